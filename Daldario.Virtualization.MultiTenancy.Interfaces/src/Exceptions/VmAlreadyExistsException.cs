/*
 * Exception for a BIOS ID already stored in the database; the ID is kept in a read-only property
 * and is null otherwise.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class VmAlreadyExistsException : Exception
    {
        public VmAlreadyExistsException() { }
        public VmAlreadyExistsException(string biosId) : base($"VM with bios id '{biosId}' already exists in database")
        {
            BiosId = biosId;
        }
        public string BiosId { get; }
    }
}
