/*
 * ItemKey wraps one key string, and ItemKeyList holds a list of them that starts empty rather than
 * null when built through its constructor.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Boards
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public class ItemKey
    {
        public ItemKey(string key)
        {
            Key = key;
        }

        public ItemKey()
        {
        }

        public string Key { get; set; }
    }

    public class ItemKeyList
    {
        public ItemKeyList()
        {
            Items = new List<ItemKey>();
        }

        public List<ItemKey> Items { get; set; }
    }
}
