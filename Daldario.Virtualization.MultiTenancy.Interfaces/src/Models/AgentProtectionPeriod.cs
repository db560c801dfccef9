/*
 * A protection period given as a start tick and a count of ticks.
 */
using System;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    public class AgentProtectionPeriod
    {
        public UInt32 StartTick { get; set; }
        public UInt32 TicksCount { get; set; }
    }
}
