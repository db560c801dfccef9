namespace Daldario.Viis.Tasks.Interfaces
{
    using System;

    /// <summary>
    /// Token used by a task processor.
    /// </summary>
    public interface ITaskToken
        : IProgress<int>
    {
        /// <summary>
        /// Gets task state.
        /// </summary>
        TaskInfo TaskInfo { get; }

        /// <summary>
        /// Sets task stage till the next call.
        /// </summary>
        /// <param name="stage">The task stage.</param>
        void ReportStage(string stage);
    }
}
