/*
 * Exception for a virtual machine whose BIOS ID is already taken; the BIOS ID is stored in Data
 * under "biosId" and read back by BiosId.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions
{
    public sealed class MultiTenancyVmAlreadyExistsException : Exception
    {
        public string BiosId
        {
            // Null when no BIOS ID was supplied.
            get { return Data["biosId"]?.ToString(); }
        }

        public MultiTenancyVmAlreadyExistsException()
        {
        }

        public MultiTenancyVmAlreadyExistsException(string biosId, Exception innerException = null)
            : base($"The virtual machine with BIOS ID: {biosId} already exists.", innerException)
        {
            Data["biosId"] = biosId;
        }
    }
}
