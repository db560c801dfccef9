namespace Daldario.Viis.Tasks.Interfaces
{
    /// <summary>
    /// Task processing state.
    /// </summary>
    public enum TaskState
    {
        /// <summary>
        /// The task was created.
        /// </summary>
        Created,
        /// <summary>
        /// The task was queued for processing.
        /// </summary>
        Queued,
        /// <summary>
        /// The task is starting.
        /// </summary>
        Starting,
        /// <summary>
        /// The task is running.
        /// </summary>
        Running,
        /// <summary>
        /// The task was successfully processed.
        /// </summary>
        Completed,
        /// <summary>
        /// The task processing stopping initiated by a failure.
        /// </summary>
        StoppingToFailed,
        /// <summary>
        /// The task processing stopping initiated by a user.
        /// </summary>
        StoppingToCancelled,
        /// <summary>
        /// The task processing was failed.
        /// </summary>
        Failed,
        /// <summary>
        /// The task processing was canceled.
        /// </summary>
        Cancelled
    }
}
