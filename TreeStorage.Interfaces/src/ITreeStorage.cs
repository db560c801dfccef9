namespace TreeStorage.Interfaces
{
    /// <summary>
    /// A tree of named nodes, each holding string values by key. Reads see committed data;
    /// writes go through a transaction.
    /// </summary>
    public interface ITreeStorage
    {
        ITreeStorageNode Root { get; }

        ITreeStorageTransaction BeginUpdate();

        ITreeStorage GetSubStorage(string name);

        bool TryGetSubStorage(string name, out ITreeStorage storage);

        ITreeStorage GetOrCreateSubStorage(string name);

        void RemoveSubstorage(string name);
    }
}
