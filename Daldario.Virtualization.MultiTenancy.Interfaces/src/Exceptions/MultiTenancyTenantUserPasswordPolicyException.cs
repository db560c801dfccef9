/*
 * Exception for a tenant administrator password that fails the password recommendations, with a
 * fixed message and the underlying failure kept as the inner exception.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class MultiTenancyTenantUserPasswordPolicyException : Exception
    {
        public MultiTenancyTenantUserPasswordPolicyException() { }
        public MultiTenancyTenantUserPasswordPolicyException(Exception inner) : base("The password of the tenant administrator does not meet the Daldario Security Center password security recommendations.", inner) { }
    }
}
