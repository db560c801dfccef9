/*
 * Describes the protection window of one virtual machine together with its tenant; the nullable
 * timestamps let a start or stop time be absent.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    public class AgentProtectionPeriodInfo
    {
        public string VmId { get; set; }               
        public string VmName { get; set; }
        public string TenantId { get; set; }            
        public string TenantName { get; set; }
        public DateTime? ProtectionStartedTimestamp { get; set; }     
        public DateTime? ProtectionStoppedTimestamp { get; set; }     
    }
}
