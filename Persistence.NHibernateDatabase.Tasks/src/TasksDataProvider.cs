/*
 * Stores and loads tasks through NHibernate stateless sessions, each operation opening its own
 * session. AddTask inserts one task row in the Created state, plus one row per data pair, in a
 * single transaction. GetTasks reads every task with its data items and builds a
 * PersistentTaskInfo for each, using the blueprint registered for the task type to choose the
 * types for rollback info and result. States are stored as enum names and the access policy as XML
 * through a DTO, with private converters mapping each direction. UpdateTask and UpdateTaskData
 * only create transaction objects that write when disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.VIIS.Serialization;
using Daldario.Viis.Tasks.Dto;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Persistence;

using NHibernate;

using Persistence.NHibernateDatabase.Scheme.Models.Tasks;

using XmlSerializer = Daldario.VIIS.Serialization.XmlSerializer;

namespace Persistence.NHibernateDatabase.Tasks
{
    /// <inheritdoc />
    [ServiceLogTarget]
    [SvmManagementLogTarget]
    public sealed class TasksDataProvider : ITasksDataProvider
    {
        // Empty namespaces for XML Serializer.
        private static readonly XmlSerializerNamespaces EmptyNamespaces;

        /// <summary>
        ///     XML Serializer for Serialization and Deserialization operations.
        /// </summary>
        private static readonly XmlSerializer Serializer;

        // Services.
        private readonly IComponentLogger _logger;

        private readonly ISessionFactory _sessionFactory;
        /// <summary>
        /// Maps a task type to its registration. GetTasks needs a registration for every stored
        /// type, or it throws.
        /// </summary>
        private readonly ITaskBlueprintContainer _blueprintContainer;

        // Constructors.

        /// <summary>
        ///     Initializes static fields of <see cref="TasksDataProvider" /> class.
        /// </summary>
        static TasksDataProvider()
        {
            // Configure namespaces.
            EmptyNamespaces = new XmlSerializerNamespaces();
            EmptyNamespaces.Add(string.Empty, string.Empty);

            // Configure XML Serializer.
            Serializer = new XmlSerializer(null, null);
        }

        /// <summary>
        ///     Initializes <see cref="TasksDataProvider" /> class.
        /// </summary>
        public TasksDataProvider(
            ISessionFactory sessionFactory,
            ITaskBlueprintContainer blueprintContainer,
            IComponentLogger parentLogger)
        {
            _sessionFactory = sessionFactory;

            _blueprintContainer = blueprintContainer;

            // A child logger created for this class's type, so its messages are attributed to the
            // provider.
            _logger = parentLogger.CreateChildLogger(GetType());

            _logger.Debug($"An instance of {nameof(TasksDataProvider)} has been created");
        }

        #region Implementation of ITasksDataProvider

        /// <inheritdoc />
        public void AddTask(
            string id,
            string type,
            string? parentTaskId,
            TaskAccessPolicy accessPolicy,
            object? parameter,
            List<KeyValuePair<string, string>>? data,
            DateTimeOffset creationTime,
            TimeSpan lifetime)
        {
            // Traces the id, type, parent id, access policy and lifetime. The parameter, data and
            // creation time are not traced. The ! only satisfies nullability, so a null parent id
            // is passed through.
            _logger.TraceMessageWithParameters(
                GetNameForLogging(),
                () => id,
                () => type,
                () => parentTaskId!,
                () => accessPolicy,
                () => lifetime);

            // NOTE: 'parameter' is not supported so far.
            using (IStatelessSession session = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // A new task starts in the Created state with progress 0 and no stage, result,
                // rollback or error info. All three change times equal the creation time in UTC,
                // and StartTime stays null until set through UpdateTask.
                TaskDbModel taskDbModel;

                // Create a task.

                taskDbModel = new TaskDbModel
                {
                    TaskId = id,
                    Type = type,
                    State = ConvertState(TaskState.Created),
                    ParentTaskId = parentTaskId,
                    AccessPolicy = ConvertAccessPolicy(accessPolicy),
                    Stage = null,
                    Progress = 0,
                    RollbackInfo = null,
                    Result = null,
                    ErrorInfo = null,
                    CreationTime = creationTime.UtcDateTime,
                    ProgressChangeTime = creationTime.UtcDateTime,
                    StateChangeTime = creationTime.UtcDateTime,
                    StartTime = default,
                    Lifetime = lifetime,
                };

                // The task is inserted before its data items because each item references it.
                session.Insert(taskDbModel);

                // A null list and an empty list both leave the task without data items.
                if (data is not null)
                {
                    foreach (KeyValuePair<string, string> x in data)
                    {
                        TaskDataItemDbModel taskDataItemDbModel = new TaskDataItemDbModel
                        {
                            Key = x.Key,
                            Value = x.Value,
                            Task = taskDbModel,
                        };

                        session.Insert(taskDataItemDbModel);
                    }
                }

                // One commit covers the task and all its items, so a failure partway through
                // commits neither.
                transaction.Commit();
            }
        }

        /// <inheritdoc />
        public PersistentTaskInfo[] GetTasks()
        {
            TaskDbModel[] sqlTasks;

            using (IStatelessSession session = _sessionFactory.OpenStatelessSession())
            {
                // Loads every task row, with no filtering by state or lifetime.
                sqlTasks = session.Query<TaskDbModel>().ToArray();

                foreach (TaskDbModel task in sqlTasks)
                {
                    // Runs one extra query per task, so ten tasks take eleven queries in total.
                    // The lists are materialized with ToList while the session is still open.
                    task.Data = session.Query<TaskDataItemDbModel>().Where(x => x.Task == task).ToList();
                }
            }

            // Conversion runs after the session is closed, which works because every value it
            // reads was already loaded above.
            return sqlTasks
                .Select(x =>
                {
                    // An unregistered type makes the whole call throw, and no partial array is
                    // returned.
                    if (!_blueprintContainer.TryGetBlueprint(x.Type, out TaskBlueprintRegistration blueprint))
                    {
                        throw new Exception();
                    }

                    // A null result means the task has no error info, and the null is passed on
                    // below.
                    TaskErrorInfoDto? errorInfo = (TaskErrorInfoDto?) Serializer
                        .DeserializeNullExceptionSupressed(x.ErrorInfo, typeof(TaskErrorInfoDto));

                    string taskId = x.TaskId;
                    string type = x.Type;
                    TaskState state = ConvertState(x.State);
                    string? parentTaskId = x.ParentTaskId;
                    TaskAccessPolicy accessPolicy = ConvertAccessPolicy(x.AccessPolicy);
                    string? stage = x.Stage;
                    int progress = x.Progress;
                    // The blueprint gives the concrete type for deserializing, because the column
                    // holds only XML.
                    object? rollbackInfo = Serializer.DeserializeNullExceptionSupressed(
                        x.RollbackInfo,
                        blueprint.RollbackInfoType);
                    object? result = Serializer.DeserializeNullExceptionSupressed(x.Result, blueprint.ResultType);
                    // Items are copied into plain pairs in the order the query returned them.
                    List<KeyValuePair<string, string>> data = x.Data.Select(
                        item => KeyValuePair.Create(item.Key, item.Value)).ToList();

                    return new PersistentTaskInfo(
                        taskId,
                        type,
                        state,
                        parentTaskId,
                        accessPolicy,
                        null,
                        stage,
                        progress,
                        rollbackInfo,
                        result,
                        data,
                        errorInfo is null
                        ? null
                        : new PersistentTaskErrorInfo(
                            errorInfo.Code,
                            errorInfo.Title,
                            errorInfo.Detail),
                        x.CreationTime.ToUniversalTime(),
                        x.ProgressChangeTime.ToUniversalTime(),
                        x.StateChangeTime.ToUniversalTime(),
                        x.StartTime?.ToUniversalTime(),
                        x.Lifetime);
                })
                .ToArray();
        }

        /// <inheritdoc />
        public ITaskUpdateTransaction UpdateTask(string id)
        {
            // No database access happens here. Changes are written when the returned object is
            // disposed.
            return new TaskUpdateTransaction(_sessionFactory, id);
        }

        /// <inheritdoc />
        public ITaskDataUpdateTransaction UpdateTaskData(string id)
        {
            // The same deferred pattern applies: the data replacement is written when the returned
            // object is disposed.
            return new TaskDataUpdateTransaction(_sessionFactory, id);
        }

        /// <inheritdoc />
        public void RemoveTask(string id)
        {
            int count;

            using (IStatelessSession session = _sessionFactory.OpenStatelessSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // An HQL bulk delete on the exact id. The count is the number of task rows
                // removed, and an id that does not exist gives 0 without an exception.
                count = session
                    .CreateQuery($"DELETE {nameof(TaskDbModel)} WHERE {nameof(TaskDbModel.TaskId)} = :id")
                    .SetParameter(nameof(id), id)
                    .ExecuteUpdate();

                transaction.Commit();
            }

            // Logged after the commit, so the count reflects the committed delete.
            _logger.Debug($"{GetNameForLogging()}: removed old tasks number: {count}");
        }

        #endregion Implementation of ITasksDataProvider

        // Private methods.

        /// <summary>
        ///     Converts a <see cref="TaskState"/> instance to its string representation.
        /// </summary>
        /// <param name="state"> <see cref="TaskState"/> instance. </param>
        /// <returns>
        ///     A string representation of <paramref name="state"/>.
        /// </returns>
        private static string ConvertState(TaskState state)
        {
            // The "G" format gives the member name, e.g. Created becomes "Created", which
            // ConvertState(string) parses back.
            return state.ToString("G");
        }

        /// <summary>
        ///     Converts a string to a corresponding <see cref="TaskState"/>.
        /// </summary>
        /// <param name="state"> A string representation of <see cref="TaskState"/>. </param>
        /// <returns>
        ///     A <see cref="TaskState"/> instance.
        /// </returns>
        private static TaskState ConvertState(string state)
        {
            // Enum.Parse is case-sensitive here, and a stored name with no matching member throws
            // ArgumentException.
            return (TaskState)Enum.Parse(typeof(TaskState), state);
        }

        /// <summary>
        ///     Converts a <see cref="TaskAccessPolicy" /> instance to its XML representation.
        /// </summary>
        /// <param name="accessPolicy">
        ///     <see cref="TaskAccessPolicy" /> instance.
        /// </param>
        /// <returns>
        ///     XML-sting with the <see cref="TaskAccessPolicy" /> representation.
        /// </returns>
        private static string ConvertAccessPolicy(TaskAccessPolicy accessPolicy)
        {
            // Roles and users are copied to arrays for the DTO. Mode goes through the mapping
            // switch, which throws for a mode it does not list.
            TaskAccessPolicyDto accessPolicyDto = new TaskAccessPolicyDto
            {
                Mode = Convert(accessPolicy.Mode),
                SpecifiedRoles = accessPolicy.SpecifiedRoles.ToArray(),
                SpecifiedUsers = accessPolicy.SpecifiedUsers.ToArray(),
            };

            return Serializer.SerializeNullExceptionSupressed(accessPolicyDto);
        }

        /// <summary>
        ///     Deserializes an XML string to <see cref="TaskAccessPolicy" /> instance.
        /// </summary>
        /// <param name="xmlString"> XML string with the <see cref="TaskAccessPolicy" /> representation. </param>
        /// <returns>
        ///     A <see cref="TaskAccessPolicy" /> instance.
        /// </returns>
        /// <exception cref="Exception">
        ///     Occurs in the case when the <see cref="TaskAccessPolicyDto" /> object is <c>null</c>.
        /// </exception>
        private static TaskAccessPolicy ConvertAccessPolicy(string xmlString)
        {
            // Deserializes the XML to the DTO type, and a null result is handled just below.
            TaskAccessPolicyDto accessPolicyDto = (TaskAccessPolicyDto)Serializer.DeserializeNullExceptionSupressed(
                xmlString, typeof(TaskAccessPolicyDto));

            if (accessPolicyDto is null)
            {
                throw new Exception("Failed to get AccessPolicyDto");
            }

            // Missing role or user arrays in the XML become empty arrays, so the returned policy
            // never holds null lists from here.
            return new TaskAccessPolicy(
                Convert(accessPolicyDto.Mode),
                accessPolicyDto.SpecifiedRoles ?? Array.Empty<string>(),
                accessPolicyDto.SpecifiedUsers ?? Array.Empty<string>());
        }

        /// <summary>
        ///     Converts from <see cref="TaskAccessModeDto" /> to <see cref="TaskAccessMode" />.
        /// </summary>
        /// <param name="value"> Value to convert. </param>
        /// <returns>
        ///     <see cref="TaskAccessMode" /> result.
        /// </returns>
        private static TaskAccessMode Convert(TaskAccessModeDto value)
        {
            // Only NoRestrictions and AllowSpecifiedToControl are mapped; a new mode has to be added
            // to both converters, or this throws.
            return value switch
            {
                TaskAccessModeDto.NoRestrictions => TaskAccessMode.NoRestrictions,
                TaskAccessModeDto.AllowSpecifiedToControl => TaskAccessMode.AllowSpecifiedToControl,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }

        /// <summary>
        ///     Converts from <see cref="TaskAccessMode" /> to <see cref="TaskAccessModeDto" />.
        /// </summary>
        /// <param name="value"> Value to convert. </param>
        /// <returns>
        ///     <see cref="TaskAccessModeDto" /> result.
        /// </returns>
        private static TaskAccessModeDto Convert(TaskAccessMode value)
        {
            // Used on the write path, so an unmapped mode makes AddTask fail before the task is
            // inserted.
            return value switch
            {
                TaskAccessMode.NoRestrictions => TaskAccessModeDto.NoRestrictions,
                TaskAccessMode.AllowSpecifiedToControl => TaskAccessModeDto.AllowSpecifiedToControl,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }

        /// <summary>
        ///     Gets member name for logging.
        /// </summary>
        private static string GetNameForLogging([CallerMemberName] string? callerName = null)
        {
            // For example, a call from RemoveTask gives "TasksDataProvider.RemoveTask()".
            return $"{nameof(TasksDataProvider)}.{callerName}()";
        }
    }
}
