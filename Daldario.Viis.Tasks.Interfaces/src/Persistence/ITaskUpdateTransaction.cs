namespace Daldario.Viis.Tasks.Interfaces.Persistence
{
    using System;

    /// <summary>
    /// Makes changes to the task stored state.
    /// </summary>
    public interface ITaskUpdateTransaction
        : IDisposable
    {
        /// <summary>
        /// Sets task stage.
        /// </summary>
        /// <param name="stage">The task stage.</param>
        /// <param name="changeTime">The UTC time the stage was changed at.</param>
        void SetStage(string stage, DateTimeOffset changeTime);

        /// <summary>
        /// Sets task processing progress.
        /// </summary>
        /// <param name="progress">The task processing progress.</param>
        /// <param name="changeTime">The UTC time the progress was changed at.</param>
        void SetProgress(int progress, DateTimeOffset changeTime);

        /// <summary>
        /// Sets task rollback info.
        /// </summary>
        /// <param name="rollbackInfo">The task rollback info.</param>
        void SetRollbackInfo(object rollbackInfo);

        /// <summary>
        /// Sets task processing result.
        /// </summary>
        /// <param name="result">The task processing result.</param>
        void SetResult(object result);

        /// <summary>
        /// Sets task state.
        /// </summary>
        /// <param name="state">The task state.</param>
        /// <param name="changeTime">The UTC time the state was changed at.</param>
        void SetState(TaskState state, DateTimeOffset changeTime);

        /// <summary>
        /// Sets task error info.
        /// </summary>
        /// <param name="errorInfo">The task error info.</param>
        void SetErrorInfo(PersistentTaskErrorInfo errorInfo);

        /// <summary>
        /// Sets a UTC time the task processing was started at.
        /// </summary>
        /// <param name="startTime">The time the task processing was started at.</param>
        void SetStartTime(DateTimeOffset startTime);
    }
}
