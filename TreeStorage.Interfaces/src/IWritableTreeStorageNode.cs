/*
 * Writable tree node reached through a transaction root; it can create, walk and remove child
 * nodes.
 */
namespace TreeStorage.Interfaces
{
    public interface IWritableTreeStorageNode
    {
        IWritableKeyValueStorage Values { get; }

        string[] GetSubnodeNames();

        IWritableTreeStorageNode GetSubnode(string name);

        bool TryGetSubnode(string name, out IWritableTreeStorageNode node);

        IWritableTreeStorageNode GetOrCreateSubnode(string name);

        void RemoveSubnode(string name);
    }
}
