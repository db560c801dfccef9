/*
 * Read-only view of one node row. Each query takes a session handle from the supplied factory and
 * disposes it when done. Child nodes and the value view receive the same factory, so they follow
 * the same session policy as their parent.
 */
using System;
using System.Collections.Generic;
using TreeStorage.Interfaces;
using System.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class TreeStorageNode : ITreeStorageNode
    {
        private readonly Func<SessionHandle> _getSessionHandleFunc;
        private readonly TreeStorageNodeData _data;

        public TreeStorageNode(Func<SessionHandle> getSessionHandleFunc, TreeStorageNodeData data)
        {
            _getSessionHandleFunc = getSessionHandleFunc;
            _data = data;
        }

        public string[] GetSubnodeNames()
        {
            using (var handle = _getSessionHandleFunc())
            {
                // Children are rows whose ParentId equals this row's Id; a node without children
                // yields an empty array.
                return handle.Session.Query<TreeStorageNodeData>()
                    .Where(x => (x.ParentId == _data.Id))
                    .Select(x => x.Name)
                    .ToArray();
            }
        }

        ITreeStorageNode ITreeStorageNode.GetSubnode(string name)
        {
            if (!TryGetSubnode(name, out var node)) throw new KeyNotFoundException(name);

            return node;
        }

        IKeyValueStorage ITreeStorageNode.Values => new ValueStorage(_getSessionHandleFunc, _data);

        public bool TryGetSubnode(string name, out ITreeStorageNode node)
        {
            using (var handle = _getSessionHandleFunc())
            {
                // FirstOrDefault takes a single match even if several children share a name; no
                // match gives false and a null node.
                var subModel = handle.Session.Query<TreeStorageNodeData>()
                    .FirstOrDefault(x => (x.ParentId == _data.Id) && (x.Name == name));
                if (subModel != null)
                {
                    node = new TreeStorageNode(_getSessionHandleFunc, subModel);
                    return true;
                }

                node = null;
                return false;
            }
        }
    }
}
