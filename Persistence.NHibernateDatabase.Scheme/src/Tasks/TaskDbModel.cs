/*
 * A persisted task, with ids for itself and its parent, type, state, access policy, stage and
 * integer progress. It also keeps text for rollback info, result and error, and a list of
 * key/value data items. Creation, progress-change and state-change times are required, StartTime
 * alone is nullable, and Lifetime is a TimeSpan.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Tasks
{
    using System;
    using System.Collections.Generic;

    public class TaskDbModel
    {
        public virtual ulong Id { get; set; }
        public virtual string TaskId { get; set; }
        public virtual string Type { get; set; }
        public virtual string State { get; set; }
        public virtual string ParentTaskId { get; set; }
        public virtual string AccessPolicy { get; set; }
        public virtual string Stage { get; set; }
        public virtual int Progress { get; set; }
        public virtual string RollbackInfo { get; set; }
        public virtual string Result { get; set; }
        public virtual string ErrorInfo { get; set; }
        public virtual IList<TaskDataItemDbModel> Data { get; set; }
        public virtual DateTime CreationTime { get; set; }
        public virtual DateTime ProgressChangeTime { get; set; }
        public virtual DateTime StateChangeTime { get; set; }
        public virtual DateTime? StartTime { get; set; }
        public virtual TimeSpan Lifetime { get; set; }
    }
}
