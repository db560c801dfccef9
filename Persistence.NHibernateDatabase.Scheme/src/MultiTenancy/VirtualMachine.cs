/*
 * A virtual machine's identity and network naming, with VM and BIOS ids, host, NetBIOS and DNS
 * names, domain and IP address, all as strings. Created and updated times are nullable, so an
 * unknown time stays null, and TenantToVmMappings ties the machine to tenants.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    using System;
    using System.Collections.Generic;

    public class VirtualMachine
    {
        public virtual ulong Id { get; set; }
        public virtual string VmId { get; set; }
        public virtual string BiosId { get; set; }
        public virtual DateTime? CreatedTime { get; set; }
        public virtual DateTime? UpdatedTime { get; set; }
        public virtual string Name { get; set; }
        public virtual string UserData { get; set; }
        public virtual string HostName { get; set; }
        public virtual string NetBiosName { get; set; }
        public virtual string Domain { get; set; }
        public virtual string DnsDomain { get; set; }
        public virtual string DnsName { get; set; }
        public virtual string IpAddress { get; set; }

        public virtual IList<TenantToVm> TenantToVmMappings { get; set; }
    }
}
