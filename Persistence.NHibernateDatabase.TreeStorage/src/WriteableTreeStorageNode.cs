/*
 * Writable view of one node row. It creates, lists and recursively removes child rows, and it
 * exposes the node's values for writing. Every operation takes a handle from the supplied factory,
 * and children and views built from it get the same factory. AsTreeStorageNode gives a read-only
 * view of the same row.
 */
using System;
using System.Collections.Generic;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using System.Linq;
using TreeStorage.Interfaces;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class WriteableTreeStorageNode : IWritableTreeStorageNode
    {
        private readonly Func<SessionHandle> _getSessionHandleFunc;
        private readonly TreeStorageNodeData _data;

        public WriteableTreeStorageNode(Func<SessionHandle> getSessionHandleFunc, TreeStorageNodeData data)
        {
            _getSessionHandleFunc = getSessionHandleFunc;
            _data = data;
        }

        public string[] GetSubnodeNames()
        {
            using (var handle = _getSessionHandleFunc())
            {
                return handle.Session.Query<TreeStorageNodeData>()
                    .Where(x => (x.ParentId == _data.Id))
                    .Select(x => x.Name)
                    .ToArray();
            }
        }

        IWritableTreeStorageNode IWritableTreeStorageNode.GetSubnode(string name)
        {
            if (!TryGetSubnode(name, out var node)) throw new KeyNotFoundException(name);

            return node;
        }

        public bool TryGetSubnode(string name, out IWritableTreeStorageNode node)
        {
            using (var handle = _getSessionHandleFunc())
            {
                var subModel = handle.Session.Query<TreeStorageNodeData>()
                    .FirstOrDefault(x => (x.ParentId == _data.Id) && (x.Name == name));
                if (subModel != null)
                {
                    node = new WriteableTreeStorageNode(_getSessionHandleFunc, subModel);
                    return true;
                }

                node = null;
                return false;
            }
        }

        /// <summary>
        /// Lookup and insert use separate handles; with a transaction's no-op handles, both run in
        /// the same session.
        /// </summary>
        public IWritableTreeStorageNode GetOrCreateSubnode(string name)
        {
            if (TryGetSubnode(name, out var foundNode)) return foundNode;

            var newNode = new TreeStorageNodeData { Name = name, ParentId = _data.Id };
            using (var handle = _getSessionHandleFunc())
            {
                handle.Session.Insert(newNode);
            }

            // The returned node wraps the same object passed to Insert, so later child queries use
            // whatever Id it holds after insertion.
            return new WriteableTreeStorageNode(_getSessionHandleFunc, newNode);
        }

        public void RemoveSubnode(string name)
        {
            // A missing name is ignored, so removing an absent child does nothing.
            if (!TryGetSubnode(name, out var subnode)) return;

            // Descendants are removed depth-first before this child, so the child rows are gone
            // before their parent row is deleted; a subtree d levels deep recurses d levels.
            foreach (var childName in subnode.GetSubnodeNames()) subnode.RemoveSubnode(childName);

            using (var handle = _getSessionHandleFunc())
            {
                // Deletes every child of this node with the given name; the database deletes the
                // item rows owned by these nodes with them (on-delete cascade in the mapping).
                handle.Session.CreateQuery(@"DELETE TreeStorageNodeData root WHERE root.Name = :name AND root.ParentId = :parentId")
                    .SetParameter("name", name)
                    .SetParameter("parentId", _data.Id)
                    .ExecuteUpdate();
            }
        }

        /// <summary>
        /// Values write against this node row through the same handle factory.
        /// </summary>
        IWritableKeyValueStorage IWritableTreeStorageNode.Values => new WriteableKeyValueStorage(_getSessionHandleFunc, _data);

        public ITreeStorageNode AsTreeStorageNode()
        {
            return new TreeStorageNode(_getSessionHandleFunc, _data);
        }
    }
}
