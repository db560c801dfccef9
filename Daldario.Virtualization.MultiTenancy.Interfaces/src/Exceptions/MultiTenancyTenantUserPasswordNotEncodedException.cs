/*
 * Exception for a tenant user password that is not a Base64 string, wrapping the decoding failure
 * as its inner exception.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class MultiTenancyTenantUserPasswordNotEncodedException : Exception
    {
        public MultiTenancyTenantUserPasswordNotEncodedException() { }
        public MultiTenancyTenantUserPasswordNotEncodedException(Exception inner) : base("Tenant user password is not base64 string", inner) { }
    }
}
