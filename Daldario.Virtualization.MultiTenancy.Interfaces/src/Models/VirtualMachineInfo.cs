/*
 * Describes a virtual machine that is registered for a tenant: its ids, nullable creation and
 * update times, free-form user data, and its network names and address.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    public class VirtualMachineInfo
    {
        public string Id { get; set; }
        /// <summary>
        /// The cache finds a machine's tenant by this value, and the already-exists exceptions
        /// report a duplicate BIOS ID.
        /// </summary>
        public string BiosId { get; set; }  // unique id by current virtualization system
        public DateTime? CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
        public string Name { get; set; }
        public string UserData { get; set; }
        public string HostName { get; set; }
        public string NetBios { get; set; }
        public string Domain { get; set; }
        public string DnsName { get; set; }
        public string DnsDomain { get; set; }
        public string IpAddress { get; set; }
    }   
}
