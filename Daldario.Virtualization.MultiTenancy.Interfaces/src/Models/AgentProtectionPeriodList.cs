/*
 * Groups the protection periods of agents under a start time, together with send and poll period
 * values.
 */
using System;
using System.Collections.Generic;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    public class AgentProtectionPeriodList
    {
        public DateTime Start { get; set; }               
        public UInt32 SendPeriod { get; set; }
        public UInt32 PollPeriod { get; set; }            
        public List<AgentInfo> Agents { get; set; }
    }
}
