/*
 * Collects column changes for a single task row and writes them all in one HQL UPDATE when
 * disposed. Each setter records a property name and value in a dictionary through Update, which
 * takes the name from a lambda. Setters that take a change time also record the matching timestamp
 * in UTC, and object inputs are stored as XML strings. Setting the same column again overwrites
 * the earlier value, so only the last value per column is written. Dispose commits only when
 * exactly one row changed. If no setter was called, Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Daldario.VIIS.Serialization;
using Daldario.Viis.Tasks.Dto;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Persistence;

using NHibernate;

using Persistence.NHibernateDatabase.Scheme.Models.Tasks;

namespace Persistence.NHibernateDatabase.Tasks
{
    /// <inheritdoc />
    internal sealed class TaskUpdateTransaction : ITaskUpdateTransaction
    {
        private readonly ISessionFactory _sessionFactory;
        private readonly string _taskId;

        /// <summary>
        /// Keys are TaskDbModel property names. Each key serves as both the HQL property name and
        /// the parameter name in Dispose.
        /// </summary>
        private readonly Dictionary<string, object> _columnsToUpdate;

        /// <inheritdoc cref="XmlSerializer" />
        private readonly XmlSerializer XmlSerializer = new XmlSerializer(null, null);

        /// <summary>
        ///     Creates instance of <see cref="TaskUpdateTransaction"/> class.
        /// </summary>
        /// <param name="sessionFactory"> A session factory instance. </param>
        /// <param name="taskId"> Task identifier. </param>
        public TaskUpdateTransaction(ISessionFactory sessionFactory, string taskId)
        {
            _sessionFactory = sessionFactory;
            _taskId = taskId;

            _columnsToUpdate = new Dictionary<string, object>();
        }

        /// <inheritdoc />
        public void SetStage(string? stage, DateTimeOffset changeTime)
        {
            Update<string?>(x => x.Stage, stage);
            // SetStage and SetProgress both record ProgressChangeTime, so if both are called the
            // later call's time is the one written.
            Update<DateTime>(x => x.ProgressChangeTime, changeTime.UtcDateTime);
        }

        /// <inheritdoc />
        public void SetProgress(int progress, DateTimeOffset changeTime)
        {
            Update(x => x.Progress, progress);
            Update<DateTime>(x => x.ProgressChangeTime, changeTime.UtcDateTime);
        }

        /// <inheritdoc />
        public void SetRollbackInfo(object? rollbackInfo)
        {
            // The column receives whatever string the serializer returns, possibly null, in place
            // of the old value.
            string? serializedRollbackInfo = XmlSerializer.SerializeNullExceptionSupressed(rollbackInfo);
            Update<string?>(x => x.RollbackInfo, serializedRollbackInfo);
        }

        /// <inheritdoc />
        public void SetResult(object? result)
        {
            string? serializedResult = XmlSerializer.SerializeNullExceptionSupressed(result);
            Update<string?>(x => x.Result, serializedResult);
        }

        /// <inheritdoc />
        public void SetState(TaskState state, DateTimeOffset changeTime)
        {
            Update(x => x.State, state);
            Update<DateTime>(x => x.StateChangeTime, changeTime.UtcDateTime);
        }

        /// <inheritdoc />
        public void SetErrorInfo(PersistentTaskErrorInfo errorInfo)
        {
            // The three fields are copied into a DTO, so the stored XML has the DTO's shape rather
            // than the persistent type's.
            string? serializedErrorInfo = XmlSerializer.SerializeNullExceptionSupressed(
                new TaskErrorInfoDto
                {
                    Code = errorInfo.Code,
                    Detail = errorInfo.Detail,
                    Title = errorInfo.Title,
                });

            Update<string?>(x => x.ErrorInfo, serializedErrorInfo);
        }

        /// <inheritdoc />
        public void SetStartTime(DateTimeOffset startTime)
        {
            // The value is recorded as DateTime? to match the nullable StartTime property, but the
            // value passed here always has a date.
            Update<DateTime?>(x => x.StartTime, startTime.UtcDateTime);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // With nothing recorded, no session is opened, and the task's existence is not
            // checked.
            if (!_columnsToUpdate.Any())
            {
                return;
            }

            using (IStatelessSession session = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // For example, after SetProgress(50, t) the keys are Progress and
                // ProgressChangeTime, which gives "Progress = :Progress, ProgressChangeTime =
                // :ProgressChangeTime".
                string columnsToUpdate = string.Join(", ", _columnsToUpdate.Keys.Select(x => $"{x} = :{x}"));

                // The entity and property names come from nameof, so renaming a TaskDbModel
                // property changes the generated HQL with it. The task id is bound as a parameter
                // and compared as given.
                IQuery query = session
                    .CreateQuery(
                        $"UPDATE {nameof(TaskDbModel)} " +
                        $"SET {columnsToUpdate} " +
                        $"WHERE {nameof(TaskDbModel.TaskId)} = :taskId")
                    .SetParameter("taskId", _taskId);

                // Each key was already used as a parameter name in the SET clause, so every
                // placeholder gets a value here.
                foreach (KeyValuePair<string, object> kvp in _columnsToUpdate)
                {
                    query.SetParameter(kvp.Key, kvp.Value);
                }

                int rowsAffectedCount = query.ExecuteUpdate();

                // Throwing before Commit leaves the update uncommitted.
                if (rowsAffectedCount == 0)
                {
                    throw new InvalidOperationException(
                        $"The task with id '{_taskId}' was not found in the database.");
                }

                // More than one matching row is also treated as an error, and this update is not
                // committed either.
                if (rowsAffectedCount > 1)
                {
                    throw new InvalidOperationException(
                        $"Multiple task entries with id '{_taskId}' were found in the database.");
                }

                transaction.Commit();
            }
        }

        private void Update<T>(Expression<Func<TaskDbModel, T>> propertyExpression, object? value)
        {
            // Only a plain property access such as x => x.Stage works. Any other expression shape
            // fails these casts with InvalidCastException.
            string propertyName = ((PropertyInfo) ((MemberExpression) propertyExpression.Body).Member).Name;
            // The indexer overwrites an earlier value for the same column. The ! only silences the
            // nullable warning, so null is still stored and bound.
            _columnsToUpdate[propertyName] = value!;
        }
    }
}
