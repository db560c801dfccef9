/*
 * Exception raised when the path of an LVM device still cannot be found after repeated lookups.
 */
using System;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment.Exceptions
{
    [Serializable]
    public class CannotFindLvmDiskException : Exception
    {
        public CannotFindLvmDiskException(string errorMessage)
            : base(errorMessage)
        {
        }
    }
}
