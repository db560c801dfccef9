/*
 * A key/value pair that belongs to one TreeStorageNodeData, which lists it among its items.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.TreeStorage
{
    public class TreeStorageItemData
    {
        public virtual ulong Id { get; set; }
        public virtual TreeStorageNodeData Node { get; set; }
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
    }
}
