/*
 * Splits a delimited security string into fields while honouring double-quoted sections: a
 * delimiter inside quotes stays part of its field, and a doubled quote becomes a literal quote.
 * SplitSecurityString hides doubled quotes as '#', lets CleanupString turn unquoted delimiters
 * into '¤', then strips the remaining quotes, restores '#' as a quote and splits on '¤'.
 */
using System;
using System.Text;

namespace BririZa.Legacy.Security.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// With the default delimiter, a|"b|c"|d becomes a¤"b|c"¤d, then a¤b|c¤d, giving a, b|c and
        /// d. Null, empty or whitespace input gives an empty array, and any '#' or '¤' already in
        /// the input ends up as a quote or a field break.
        /// </summary>
        public static string[] SplitSecurityString(this string input, char delimiter = '|')
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                var toTransform = input;
                if (input.StartsWith("\"") && input.EndsWith("\""))
                    toTransform = input.Substring(1, input.Length - 2);

                toTransform = toTransform.Replace("\"\"", "#");
                // The outer quotes are put back so that CleanupString treats the whole value as
                // quoted and does not split it.
                if (input.StartsWith("\"") && input.EndsWith("\""))
                    toTransform = "\"" + toTransform + "\"";
                toTransform = CleanupString(toTransform, delimiter);
                toTransform = toTransform.Replace("\"", "");
                toTransform = toTransform.Replace("#", "\"");
                return toTransform.Split('¤');
            }

            return Array.Empty<string>();
        }

        public static string CleanupString(string input, char delimiter = '|')
        {
            var state = 0;

            var result = new StringBuilder("");

            foreach (var tkn in input)
                if (state == 0)
                {
                    if (tkn == delimiter)
                    {
                        result.Append('¤');
                    }
                    else if (tkn == '\"')
                    {
                        state = 1;
                        result.Append(tkn);
                    }
                    else
                    {
                        result.Append(tkn);
                    }
                }
                else
                {
                    if (tkn == '\"') state = 0;
                    result.Append(tkn);
                }

            return result.ToString();
        }
    }
}
