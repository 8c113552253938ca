/*
 * Exception for licensing failures, built from a message and one of three category codes.
 */
using System;

namespace ModuleHandling
{
    public class LicenseException : Exception
    {
        public LicenseException(string message, LicenseExceptionCode code) : base(message)
        {
        }

        public enum LicenseExceptionCode
        {
            None,
            LicenseError,
            ConnectError
        }
    }
}
