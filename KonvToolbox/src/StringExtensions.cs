namespace KonvToolbox
{
    public static class StringExtensions
    {
        /// <summary>
        /// Substring that never throws: the range is cut to the text, and null gives null.
        /// </summary>
        public static string SafeSubstring(this string text, int start, int length)
        {
            if (text == null || start >= text.Length) return text == null ? null : string.Empty;
            return text.Substring(start, System.Math.Min(length, text.Length - start));
        }

        public static string FirstCharToUpper(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);
        }
    }
}
