using ModuleHandling;

namespace KonvToolbox
{
    public static class AdHelper
    {
        /// <summary>
        /// True on the maker's own AD domain; the check itself is ModulHandler.IsValdafenDomain.
        /// </summary>
        public static bool IsValdafenDomain()
        {
            return ModulHandler.IsValdafenDomain(false);
        }
    }
}
