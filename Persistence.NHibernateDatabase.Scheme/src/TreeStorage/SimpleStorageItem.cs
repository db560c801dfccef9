/*
 * A single flat key/value string pair with a numeric id.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.TreeStorage
{
    public class SimpleStorageItem
    {
        public virtual ulong Id { get; set; }
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
    }
}
