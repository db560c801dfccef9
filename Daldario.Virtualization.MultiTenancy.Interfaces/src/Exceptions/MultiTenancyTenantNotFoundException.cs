/*
 * Exception for an unknown tenant id; the id is written into the message and into Data under
 * "tenantId", which TenantId reads back, with an optional inner exception.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyTenantNotFoundException : Exception
    {
        public string TenantId
        {
            // Null if no id was given.
            get { return Data["tenantId"]?.ToString(); }
        }

        public MultiTenancyTenantNotFoundException()
        {
        }

        public MultiTenancyTenantNotFoundException(string tenantId, Exception innerException = null)
            : base($"The tenant with id='{tenantId}' was not found.", innerException)
        {
            Data["tenantId"] = tenantId;
        }
    }
}
