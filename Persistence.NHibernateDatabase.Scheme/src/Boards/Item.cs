/*
 * One key/value entry of a board, with its last change time as an unsigned 32-bit Unix time,
 * fields for infrastructure id, host, cluster and datacenter, and a long UuidHash.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Boards
{
    public class Item
    {
        public virtual long Id { get; set; }
        public virtual Board Board { get; set; }
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
        public virtual uint LastChangeTimeInUnixTime { get; set; }
        public virtual string InfrastructureId { get; set; }
        public virtual string Host { get; set; }
        public virtual string Cluster { get; set; }
        public virtual string Datacenter { get; set; }
        public virtual long UuidHash { get; set; }
    }
}
