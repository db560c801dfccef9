/*
 * Exception for a missing virtual machine; the caller supplies the whole message and an optional
 * inner exception, and no id is recorded.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class MultiTenancyVmNotFoundException : Exception
    {
        public MultiTenancyVmNotFoundException() { }
        public MultiTenancyVmNotFoundException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
