/*
 * Exception for a tenant name that is already taken; the name is kept in a read-only property
 * rather than in Data, and it stays null after the parameterless constructor.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class TenantAlreadyExistsException : Exception
    {
        public TenantAlreadyExistsException() { }
        public TenantAlreadyExistsException(string name) : base($"The tenant with name '{name}' already exists.")
        {
            TenantName = name;
        }
        public string TenantName { get; }
    }
}
