/*
 * Read-only view of a tree node: its values and its named child nodes.
 */
namespace TreeStorage.Interfaces
{
    public interface ITreeStorageNode
    {
        IKeyValueStorage Values { get; }

        string[] GetSubnodeNames();

        ITreeStorageNode GetSubnode(string name);

        bool TryGetSubnode(string name, out ITreeStorageNode node);
    }
}
