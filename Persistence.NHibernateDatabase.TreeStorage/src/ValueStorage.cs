/*
 * Read-only key/value view of one node's item rows, matched by the item's Node Id; each lookup
 * opens a handle from the supplied factory and disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using TreeStorage.Interfaces;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class ValueStorage : IKeyValueStorage
    {
        private readonly Func<SessionHandle> _getSessionHandleFunc;
        private readonly TreeStorageNodeData _data;

        public ValueStorage(Func<SessionHandle> getSessionHandleFunc, TreeStorageNodeData data)
        {
            _getSessionHandleFunc = getSessionHandleFunc;
            _data = data;
        }

        public string[] GetKeys()
        {
            using (var handle = _getSessionHandleFunc())
            {
                // Keys come back in whatever order the query yields; a node without items gives an
                // empty array.
                return handle.Session.Query<TreeStorageItemData>()
                    .Where(x => x.Node.Id == _data.Id)
                    .Select(x => x.Key)
                    .ToArray();
            }
        }

        /// <summary>
        /// The indexer turns a missing key into KeyNotFoundException, while TryGetValue reports it
        /// through its return value.
        /// </summary>
        string IKeyValueStorage.this[string key]
        {
            get
            {
                if (!TryGetValue(key, out var value)) throw new KeyNotFoundException(key);

                return value;
            }
        }

        public bool TryGetValue(string key, out string value)
        {
            using (var handle = _getSessionHandleFunc())
            {
                var item = handle.Session.Query<TreeStorageItemData>()
                    .FirstOrDefault(x => x.Node.Id == _data.Id && x.Key == key);
                if (item != null)
                {
                    // A key whose row holds a null value still returns true, so Contains depends
                    // on the row existing, not on its value.
                    value = item.Value;
                    return true;
                }

                value = null;
                return false;
            }
        }

        public bool Contains(string key)
        {
            return TryGetValue(key, out _);
        }
    }
}
