/*
 * Exception for an unknown numeric virtual machine id, which is kept as a decimal string in Id.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public class VmNotFoundException : Exception
    {
        public string Id { get; }
        public VmNotFoundException() { }
        public VmNotFoundException(ulong id) : base($"The virtual machine with ID: '{id}' was not found")
        {
            Id = id.ToString();
        }
    }
}
