/*
 * Exception for a tenant group name that is already taken; the group name is stored in Data under
 * "name" and read back through TenantName, next to an optional inner exception.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyTenantGroupAlreadyExistsException : Exception
    {
        public string TenantName
        {
            // Null when the parameterless constructor was used.
            get { return Data["name"]?.ToString(); }
        }

        public MultiTenancyTenantGroupAlreadyExistsException()
        {
        }

        public MultiTenancyTenantGroupAlreadyExistsException(string name, Exception innerException = null)
            : base($"The Daldario Security Center tenant group with name '{name}' already exists.", innerException)
        {
            Data["name"] = name;
        }
    }
}
