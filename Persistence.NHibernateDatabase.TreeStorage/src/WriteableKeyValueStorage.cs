/*
 * Writes one node's item rows. Setting a key updates the existing row or inserts a new one, and
 * Remove deletes by node and key. Reads are delegated to a ValueStorage built over the same
 * session factory and node.
 */
using System;
using System.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using TreeStorage.Interfaces;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class WriteableKeyValueStorage : IWritableKeyValueStorage

    {
        private readonly Func<SessionHandle> _getSessionHandleFunc;
        private readonly TreeStorageNodeData _data;

        public WriteableKeyValueStorage(Func<SessionHandle> getSessionHandleFunc, TreeStorageNodeData data)
        {
            _getSessionHandleFunc = getSessionHandleFunc;
            _data = data;
        }

        string IWritableKeyValueStorage.this[string key]
        {
            set
            {
                // Query and write share one handle, so inside a transaction this upsert sees rows
                // written earlier in the same session.
                using (var handle = _getSessionHandleFunc())
                {
                    var item = handle.Session.Query<TreeStorageItemData>()
                        .FirstOrDefault(x => x.Node.Id == _data.Id && x.Key == key);
                    if (item != null)
                    {
                        // The session is stateless, so changing the loaded item has no effect
                        // until Update is called explicitly.
                        item.Value = value;
                        handle.Session.Update(item);
                    }
                    else
                    {
                        item = new TreeStorageItemData
                        {
                            Key = key,
                            Node = _data,
                            Value = value
                        };
                        handle.Session.Insert(item);
                    }
                }
            }
            // Reading a missing key throws KeyNotFoundException through the ValueStorage indexer.
            get => AsKeyValueStorage()[key];
        }

        public void Remove(string key)
        {
            using (var handle = _getSessionHandleFunc())
            {
                // Bulk delete; a key with no row deletes nothing and raises no error.
                handle.Session.CreateQuery(@"DELETE TreeStorageItemData item WHERE item.Node = :node AND item.Key = :key")
                    .SetParameter("node", _data)
                    .SetParameter("key", key)
                    .ExecuteUpdate();
            }
        }

        public IKeyValueStorage AsKeyValueStorage()
        {
            return new ValueStorage(_getSessionHandleFunc, _data);
        }
    }
}
