/*
 * Exception for a tenant name that is already taken; the name goes into the message and into Data
 * under "name", where TenantName reads it back.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyTenantAlreadyExistsException : Exception
    {
        public string TenantName
        {
            // Null when the parameterless constructor was used.
            get { return Data["name"]?.ToString(); ; }
        }

        public MultiTenancyTenantAlreadyExistsException()
        {
        }

        public MultiTenancyTenantAlreadyExistsException(string name, Exception innerException = null)
            : base($"Tenant with name \"{name}\" already exists", innerException)
        {
            Data["name"] = name;
        }
    }
}
