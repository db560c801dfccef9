/*
 * Pairs an agent UUID with its list of protection periods.
 */
using System;
using System.Collections.Generic;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    public class AgentInfo
    {
        public Guid AgentUuid { get; set; }
        public List<AgentProtectionPeriod> ProtectionInfo { get; set; }
    }
}
