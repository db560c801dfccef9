namespace Daldario.Viis.Tasks.Interfaces
{
    using System;

    /// <summary>
    /// Token used by a task processor during its processing rollback.
    /// </summary>
    public interface ITaskRollbackToken
        : ITaskToken, IProgress<int>
    {
        /// <summary>
        /// Gets task rollback info.
        /// </summary>
        object RollbackInfo { get; }
    }
}
