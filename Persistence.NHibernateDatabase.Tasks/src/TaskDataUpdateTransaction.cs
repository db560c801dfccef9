/*
 * Buffers a replacement set of key/value data items for one task and writes it to the database
 * only when the object is disposed. SetData just keeps the list reference. Dispose does all the
 * database work in one stateless session and transaction: it loads the task row, deletes every
 * data item whose task id matches case-insensitively, inserts one row per buffered pair linked to
 * that task, and commits. If SetData was never called, Dispose does nothing and the existing items
 * stay as they are.
 */
using System.Collections.Generic;
using System.Linq;

using Daldario.Viis.Tasks.Interfaces.Persistence;

using NHibernate;

using Persistence.NHibernateDatabase.Scheme.Models.Tasks;

namespace Persistence.NHibernateDatabase.Tasks
{
    /// <inheritdoc />
    internal sealed class TaskDataUpdateTransaction : ITaskDataUpdateTransaction
    {
        private readonly ISessionFactory _sessionFactory;
        private readonly string _taskId;

        /// <summary>
        /// Null means no change was requested. A non-null list replaces everything, so an empty
        /// list deletes all existing items and inserts none.
        /// </summary>
        private List<KeyValuePair<string, string>>? _newTaskData;

        /// <summary>
        ///     Creates instance of <see cref="TaskDataUpdateTransaction"/> class.
        /// </summary>
        /// <param name="sessionFactory"> A session factory instance. </param>
        /// <param name="taskId"> Task identifier. </param>
        public TaskDataUpdateTransaction(ISessionFactory sessionFactory, string taskId)
        {
            _sessionFactory = sessionFactory;
            _taskId = taskId;
        }

        /// <inheritdoc />
        public void SetData(List<KeyValuePair<string, string>> data)
        {
            // Only the reference is kept, so edits the caller makes to the list before Dispose are
            // included in what gets written. A second call replaces the first list.
            _newTaskData = data;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (_newTaskData is null)
            {
                return;
            }

            using (IStatelessSession session = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // Loaded before the deletion so each new item can reference this task row.
                TaskDbModel taskModel = GetTaskModel(session);

                RemoveOldTaskData(session);

                AddNewTaskData(session, taskModel);

                // If any step above throws, Commit is skipped and neither the deletions nor the
                // insertions are committed.
                transaction.Commit();
            }
        }

        private TaskDbModel GetTaskModel(IStatelessSession session)
        {
            // Both sides are lower-cased, so "Task1" and "task1" match. SingleOrDefault throws if
            // more than one row matches.
            return session
                .Query<TaskDbModel>()
                .SingleOrDefault(task => task.TaskId.ToLowerInvariant() == _taskId.ToLowerInvariant());
        }

        private void RemoveOldTaskData(IStatelessSession session)
        {
            // ToList runs the query fully before deleting. Each item is then deleted with its own
            // statement, because a stateless session executes operations immediately.
            foreach (var dataItem in session
                .Query<TaskDataItemDbModel>()
                .Where(dataItem => dataItem.Task.TaskId.ToLowerInvariant() == _taskId.ToLowerInvariant())
                .ToList())
            {
                session.Delete(dataItem);
            }
        }

        private void AddNewTaskData(IStatelessSession session, TaskDbModel taskDbModel)
        {
            // NOTE: This cannot be null because the method is only called from Dispose after the null check.
            foreach (KeyValuePair<string, string> item in _newTaskData!)
            {
                TaskDataItemDbModel newTaskDataItem = new TaskDataItemDbModel
                {
                    Key = item.Key,
                    Value = item.Value,
                    Task = taskDbModel,
                };

                // Each pair becomes its own row. Nothing merges pairs, so duplicate keys in the
                // list produce duplicate rows.
                session.Insert(newTaskDataItem);
            }
        }
    }
}
