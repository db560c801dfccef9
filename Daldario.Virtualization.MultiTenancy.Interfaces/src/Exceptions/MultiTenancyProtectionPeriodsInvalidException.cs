/*
 * Exception for invalid protection periods, carrying only an optional message, with no inner
 * exception or extra data.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class MultiTenancyProtectionPeriodsInvalidException : Exception
    {
        public MultiTenancyProtectionPeriodsInvalidException() { }
        public MultiTenancyProtectionPeriodsInvalidException(string message) : base(message) { }
    }
}
