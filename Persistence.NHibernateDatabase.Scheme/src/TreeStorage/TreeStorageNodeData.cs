/*
 * A named tree node that points to its parent by numeric ParentId rather than by reference, and
 * lists its key/value items.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.TreeStorage
{
    using System.Collections.Generic;

    public class TreeStorageNodeData
    {
        public virtual ulong Id { get; set; }
        public virtual ulong ParentId { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<TreeStorageItemData> Items { get; set; }
    }
}
