/*
 * Raised on an operating system the code doesn't support; the message is fixed.
 */
using System;

namespace Common.Exceptions
{
    public class UnsupportedOSException : Exception
    {
        public UnsupportedOSException()
            : base("The operating system is not supported")
        {
        }
    }
}
