using System;

namespace TreeStorage.Interfaces
{
    /// <summary>
    /// Changes made through <see cref="Root"/> are kept only when <see cref="Commit"/> is called
    /// before disposal.
    /// </summary>
    public interface ITreeStorageTransaction : IDisposable
    {
        IWritableTreeStorageNode Root { get; }

        void Commit();
    }
}
