namespace Daldario.Viis.Tasks.Interfaces.Persistence
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Error info to be persisted.
    /// </summary>
    public class PersistentTaskErrorInfo
    {
        /// <summary>
        /// Gets error code.
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Gets error title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets error detail.
        /// </summary>
        public string Detail { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentTaskErrorInfo"/> class.
        /// </summary>
        public PersistentTaskErrorInfo(
            string code,
            string title,
            string detail)
        {
            // Code, title and detail are stored as given, and any of them may be null.
            Code = code;
            Title = title;
            Detail = detail;
        }
    }

    /// <summary>
    /// Task info to be persisted.
    /// </summary>
    public class PersistentTaskInfo
    {
        /// <summary>
        /// Gets task ID.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets task type.
        /// </summary>
        public string Type { get; }

        /// <summary>
        /// Gets task state.
        /// </summary>
        public TaskState State { get; }

        /// <summary>
        /// Gets parent task ID.
        /// </summary>
        public string ParentTaskId { get; }

        /// <summary>
        /// Gets task access policy.
        /// </summary>
        public TaskAccessPolicy AccessPolicy { get; }

        /// <summary>
        /// Gets task parameter.
        /// </summary>
        public object Parameter { get; }

        /// <summary>
        /// Gets task stage.
        /// </summary>
        public string Stage { get; }

        /// <summary>
        /// Gets task processing progress.
        /// </summary>
        public int Progress { get; }

        /// <summary>
        /// Gets task rollback info.
        /// </summary>
        public object RollbackInfo { get; }

        /// <summary>
        /// Gets task processing result.
        /// </summary>
        public object Result { get; }

        /// <summary>
        /// Gets task data.
        /// </summary>
        public List<KeyValuePair<string, string>> Data { get; }

        /// <summary>
        /// Gets task error info.
        /// </summary>
        public PersistentTaskErrorInfo ErrorInfo { get; }

        /// <summary>
        /// Gets the UTC time the task was created.
        /// </summary>
        public DateTimeOffset CreationTime { get; }

        /// <summary>
        /// Gets the UTC time the task progress was last changed at.
        /// </summary>
        public DateTimeOffset ProgressChangeTime { get; }

        /// <summary>
        /// Gets the UTC time the task state was last changed at.
        /// </summary>
        public DateTimeOffset StateChangeTime { get; }

        /// <summary>
        /// Gets the UTC time the task processing was started at.
        /// </summary>
        public DateTimeOffset? StartTime { get; }

        /// <summary>
        /// Gets a time after which the completing task is automatically removed.
        /// </summary>
        public TimeSpan Lifetime { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistentTaskInfo"/> class.
        /// </summary>
        public PersistentTaskInfo(
            string id,
            string type,
            TaskState state,
            string parentTaskId,
            TaskAccessPolicy accessPolicy,
            object parameter,
            string stage,
            int progress,
            object rollbackInfo,
            object result,
            List<KeyValuePair<string, string>> data,
            PersistentTaskErrorInfo errorInfo,
            DateTimeOffset creationTime,
            DateTimeOffset progressChangeTime,
            DateTimeOffset stateChangeTime,
            DateTimeOffset? startTime,
            TimeSpan lifetime)
        {
            // The constructor stores every argument as given, with no validation: null strings, a
            // null Data list, null ErrorInfo and any Progress value, including negative ones or
            // values above 100, are kept as they are.
            Id = id;
            Type = type;
            State = state;
            ParentTaskId = parentTaskId;
            AccessPolicy = accessPolicy;
            Parameter = parameter;
            Stage = stage;
            // Progress is a plain int copied as given; no range is enforced here, so readers
            // should not assume it has already been clamped.
            Progress = progress;
            RollbackInfo = rollbackInfo;
            Result = result;
            // The list is stored by reference, so later changes made by the caller through that
            // list also show through this property.
            Data = data;
            ErrorInfo = errorInfo;
            CreationTime = creationTime;
            ProgressChangeTime = progressChangeTime;
            StateChangeTime = stateChangeTime;
            // StartTime is nullable while the other times are not, so a null value can stand for a
            // task whose processing has not started, such as one still Created or Queued.
            StartTime = startTime;
            // Lifetime is stored as given; a zero or negative span is not rejected here.
            Lifetime = lifetime;
        }
    }
}
