namespace Daldario.Viis.Tasks.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Token used by a task processor during its processing.
    /// </summary>
    public interface ITaskExecutionToken
        : ITaskToken, IProgress<int>
    {
        /// <summary>
        /// Gets a task parameter.
        /// </summary>
        object Parameter { get; }

        /// <summary>
        /// Gets a task cancellation token.
        /// </summary>
        CancellationToken CancellationToken { get; }

        /// <summary>
        /// Sets task rollback info till the next call.
        /// </summary>
        /// <param name="rollbackInfo">The task rollback info.</param>
        void SetRollbackInfo(object rollbackInfo);

        /// <summary>
        /// Sets task data till the next call.
        /// </summary>
        /// <param name="updateAction">The action to update task data.</param>
        void UpdateTaskData(
            Action<List<KeyValuePair<string, string>>> updateAction);
    }
}
