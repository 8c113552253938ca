/*
 * Decodes a base64 rights value that may lack its '=' padding by padding it to a multiple of four
 * and reading the bytes as Windows-1252 text; null or empty input gives an empty string.
 */
using System;
using System.Text;

namespace BririZa.Legacy.Security.Helpers
{
    public static class RightsDecode
    {
        public static string Decode(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }

            var changed = new StringBuilder(input);
            while (changed.Length % 4 != 0) changed = changed.Append('=');
            var data = Convert.FromBase64String(changed.ToString());
            return Encoding.GetEncoding(1252).GetString(data);
        }
    }
}
