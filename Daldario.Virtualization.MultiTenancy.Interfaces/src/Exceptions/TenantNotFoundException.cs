/*
 * Exception for a tenant id that is missing from the database; the id is kept in a read-only
 * property that only the id constructor sets.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class TenantNotFoundException : Exception
    {
        public TenantNotFoundException() { }
        public TenantNotFoundException(string tenantId) : base($"The tenant with id='{tenantId}' was not found in database.")
        {
            TenantId = tenantId;
        }
        public string TenantId { get; }
    }
}
