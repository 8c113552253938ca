namespace BririZa.Legacy.Security.Enum
{
    /// <summary>
    ///     Specify direction to match
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// The numbers are the stored values; reordering changes the meaning of saved data.
        /// </summary>
        Equals, // 0
        Larger, // 1
        Smaller // 2
    }
}
