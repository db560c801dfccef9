/*
 * A tenant VM's protection period record; members are virtual so NHibernate can generate
 * lazy-loading proxies for it.
 */
namespace Model.ProtectionPeriods
{
    public class AgentProtectionPeriod
    {
        public virtual ulong Id { get; set; }
        public virtual string TenantId { get; set; }
        public virtual string TenantName { get; set; }
        public virtual string VmId { get; set; }
        public virtual string VmName { get; set; }
        /// <summary>
        /// Nullable, unlike the start timestamp, so it may be absent.
        /// </summary>
        public virtual ulong? LastRealtimeProtectedTimestamp { get; set; }
        public virtual ulong ProtectionStartedTimestamp { get; set; }
        public virtual ulong? ProtectionStoppedTimestamp { get; set; }
    }
}
