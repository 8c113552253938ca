/*
 * Builds one string from an exception's message and stack trace, then those of each inner
 * exception in turn, each on its own line; a null exception gives an empty string.
 */
using System;
using System.Text;

namespace KonvToolbox
{
    public static class WinApiHelper
    {
        public static string FlattenException(this Exception exception)
        {
            var stringBuilder = new StringBuilder();

            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);

                exception = exception.InnerException;
            }

            return stringBuilder.ToString();
        }
    }
}
