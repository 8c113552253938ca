/*
 * Exception for structure data that cannot be parsed; MellemregningsStruktur.Parse throws it when
 * some units cannot be placed in the tree.
 */
using System;

namespace BririZa.Legacy.Security.Helpers
{
    public class ParseException : Exception
    {
        public ParseException()
        {
        }

        public ParseException(string message)
            : base(message)
        {
        }

        public ParseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
