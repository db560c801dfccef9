/*
 * Stores, queries and prunes agent protection periods, which are time ranges kept as Unix
 * timestamps in a separate periods database, and starts background tasks that save those periods
 * to report files. Initialize must succeed before the public operations run, and it needs an
 * already initialized task manager; it starts two periodic cleanups that share one cancellation
 * token, which Stop cancels before waiting for both. UpdateAgentProtectionPeriods turns tick-based
 * agent data into timestamped rows, trims them by tenant changes, groups and validates them per
 * VM, and hands them to SaveToDatabase. SaveToDatabase merges them with stored rows that lie
 * within one poll period. GetAgentProtectionPeriods reads rows back and clips them to the
 * requested window.
 */
using Common;
using Common.Exceptions;
using Configuration;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Utils;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Model.ProtectionPeriods;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using ProtectionPeriods.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProtectionPeriods;

    public class ProtectionPeriodsManager : IProtectionPeriodsManager, IInitializableService, ITaskBlueprintProvider
    {
        private readonly IComponentLogger _logger;
        /// <summary>
        /// Session factory for the main database; only the report-file cleanup uses it, to read and
        /// delete ReportInfo records.
        /// </summary>
        private readonly ISessionFactory _factory;

        /// <summary>
        /// Session factory for the periods database, taken from
        /// IProtectionPeriodsSessionFactory.SessionFactory; every protection period read, write and
        /// delete goes through it.
        /// </summary>
        private readonly ISessionFactory _periodsFactory;

        /// <summary>
        /// The provider of configuration values
        /// </summary>
        private readonly IConfigDataProvider _configDataProvider;

        /// <summary>
        /// The manager used to work with background tasks
        /// </summary>
        private readonly ITaskManager _taskManager;

        /// <summary>
        /// The infrastructures manager used to find agents
        /// </summary>
        private readonly IInfrastructuresManager _infrastructuresManager;

        /// <summary>
        /// Token source used to stop background tasks
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The list of background tasks
        /// </summary>
        private readonly IList<Task> _backgroundTasks = new List<Task>();

        /// <summary>
        /// Initializes an instance of the <see cref="ProtectionPeriodsManager"/> class.
        /// </summary>
        /// <param name="factory">The session factory for the main database</param>
        /// <param name="periodsFactory">The session factory for the database with protection periods</param>
        /// <param name="configDataProvider">The <see cref="IConfigDataProvider"/> instance</param>
        /// <param name="taskManager">The instance of the <see cref="ITaskManager"/> class</param>
        /// <param name="infrastructuresManager">The instance of the <see cref="IInfrastructuresManager"/> class</param>
        /// <param name="parentLogger">The logger of parent component</param>
        public ProtectionPeriodsManager(
            ISessionFactory factory,
            IProtectionPeriodsSessionFactory periodsFactory,
            IConfigDataProvider configDataProvider,
            ITaskManager taskManager,
            IInfrastructuresManager infrastructuresManager,
            IComponentLogger parentLogger)
        {
            _factory = factory;
            _periodsFactory = periodsFactory.SessionFactory;
            _configDataProvider = configDataProvider;
            _taskManager = taskManager;
            _infrastructuresManager = infrastructuresManager;
            _logger = parentLogger.CreateChildLogger(GetType());

            // This is only the starting value: the property has a public setter, and
            // RemoveOldAgentProtectionPeriodsRecords reads it again on each run, so a later change
            // applies to the next cleanup.
            MaxAgentProtectionPeriodRecordAge = configDataProvider.Multitenancy.ProtectionPeriodsRecordsLifetime;
        }

        /// <see cref="IInitializableService.Initialize"/>
        public void Initialize()
        {
            // A repeated call returns here, so the periodic tasks are not started a second time.
            if (IsInitialized)
            {
                return;
            }

            // Report tasks are started and looked up through the task manager, so this service
            // refuses to start before it.
            if (!_taskManager.IsInitialized)
            {
                _logger.Error($"Cannot start {GetType()} service: {nameof(ITaskManager)} is not started yet");
                throw new ServiceNotStartedYetException(nameof(ITaskManager));
            }

            TimeSpan reportFilesAgeCheckInterval = _configDataProvider.Multitenancy.ProtectionReportsFilesAgeCheckInterval;
            TimeSpan recordsAgeCheckInterval = _configDataProvider.Multitenancy.ProtectionPeriodsRecordsAgeCheckInterval;

            // Both tasks get the same token, so one Cancel in Stop ends both; they are kept in the
            // list so Stop can wait for them.
            _backgroundTasks.Add(StaticPeriodicTask.RunThenWait(RemoveOldAgentProtectionPeriodsRecords, recordsAgeCheckInterval, _cancellationTokenSource.Token, _logger));
            _backgroundTasks.Add(StaticPeriodicTask.RunThenWait(RemoveOldTenantProtectionReportsFiles, reportFilesAgeCheckInterval, _cancellationTokenSource.Token, _logger));

            // The flag is set only after both tasks are registered; ThrowIfNotInitialized checks
            // it.
            IsInitialized = true;
        }

        /// <see cref="IInitializableService.IsInitialized"/>
        public bool IsInitialized { get; private set; }

        /// <see cref="ITaskBlueprintProvider.GetBlueprints"/>
        public TaskBlueprintRegistration[] GetBlueprints()
        {
            // The single registration pairs the blueprint with the same parameter, result and
            // rollback types that SaveProtectionPeriodsReportToFile passes to StartTask.
            return new TaskBlueprintRegistration[]
            {
                new TaskBlueprintRegistration("SaveProtectionReport", "Saves report with agent protection periods to file", typeof(SaveProtectionReportToFileBlueprint), typeof(SaveProtectionReportToFileParameters), typeof(SaveProtectionReportTaskResult), typeof(SaveProtectionReportToFileRollbackInfo))
            };
        }

        #region Implementation of IProtectionPeriodsManager

        /// <see cref="IProtectionPeriodsManager.MaxAgentProtectionPeriodRecordAge"/>
        public TimeSpan MaxAgentProtectionPeriodRecordAge { get; set; }

        /// <see cref="IProtectionPeriodsManager.GetAgentProtectionPeriods"/>
        public IEnumerable<AgentProtectionPeriodInfo> GetAgentProtectionPeriods(Guid? tenantId, DateTime? periodStart, DateTime? periodEnd)
        {
            // This is an iterator method because of yield return, so this check and the query run
            // only when the caller begins enumerating, not at the call itself.
            ThrowIfNotInitialized();

            // Each given argument adds one fragment, joined with AND; values go through command
            // parameters, and only fixed text reaches the SQL string.
            List<string> filters = new List<string>();
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            if (tenantId != null)
            {
                filters.Add("(TenantId=@tenantId)");
                // The tenant Guid is compared in its string form, the same way VmId is written
                // from agentUuid.ToString().
                parameters["@tenantId"] = tenantId.ToString();
            }

            if (periodStart != null)
            {
                // A stored period matches when it overlaps the window: it stops after the window
                // start and starts before the window end. With window 100–200, a period 50–120
                // matches (120 > 100, 50 < 200), while 20–90 does not.
                filters.Add("(ProtectionStoppedTimestamp > @periodStart)");
                // Converted to a Unix timestamp so it can be compared with the stored timestamp
                // columns.
                parameters["@periodStart"] = (long?)TimeUtils.DateTimeToUnixTimestampUtcOrNull(periodStart);
            }

            if (periodEnd != null)
            {
                filters.Add("(ProtectionStartedTimestamp < @periodEnd)");
                parameters["@periodEnd"] = (long?)TimeUtils.DateTimeToUnixTimestampUtcOrNull(periodEnd);
            }

            // With no arguments at all, every row of the table is returned.
            string sql = "select * from agent_protection_period";
            if (filters.Count > 0)
            {
                sql += "\n where " + string.Join(" and ", filters);
            }

            // Session, transaction and command stay open as long as the caller keeps enumerating,
            // and are disposed when enumeration ends or the enumerator is disposed.
            using (IStatelessSession session = _periodsFactory.OpenStatelessSession())
            using (session.BeginTransaction(IsolationLevel.ReadCommitted))
            using (var command = session.Connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters)
                {
                    var dbParameter = command.CreateParameter();
                    dbParameter.ParameterName = parameter.Key;
                    dbParameter.Value = parameter.Value;
                    command.Parameters.Add(dbParameter);
                }

                using (var reader = command.ExecuteReader())
                {
                    // Column ordinals are resolved once, before the row loop, and not for each
                    // row.
                    int tenantIdFieldIndex = reader.GetOrdinal("TenantId");
                    int tenantNameFieldIndex = reader.GetOrdinal("TenantName");
                    int vmIdFieldIndex = reader.GetOrdinal("VmId");
                    int protectionStartedTimestampFieldIndex = reader.GetOrdinal("ProtectionStartedTimestamp");
                    int vmNameFieldIndex = reader.GetOrdinal("VmName");
                    int protectionStoppedTimestampFieldIndex = reader.GetOrdinal("ProtectionStoppedTimestamp");

                    while (reader.Read())
                    {
                        // TenantId, TenantName and VmName may be NULL and go through
                        // GetNullableStringValue; VmId and both timestamps are read directly, and
                        // the timestamps are cast from Int64 to ulong.
                        var period = new AgentProtectionPeriodInfo
                        {
                            TenantId = reader.GetNullableStringValue(tenantIdFieldIndex),
                            TenantName = reader.GetNullableStringValue(tenantNameFieldIndex),
                            VmId = reader.GetString(vmIdFieldIndex),
                            VmName = reader.GetNullableStringValue(vmNameFieldIndex),
                            ProtectionStartedTimestamp = TimeUtils.UnixTimestampUtcToDateTimeOrNull((ulong)reader.GetInt64(protectionStartedTimestampFieldIndex)),
                            ProtectionStoppedTimestamp = TimeUtils.UnixTimestampUtcToDateTimeOrNull((ulong)reader.GetInt64(protectionStoppedTimestampFieldIndex)),
                        };

                        // Clips the period to the requested window. When a bound is null, the
                        // lifted comparison is false and nothing changes. Example: window 100–200
                        // and stored 50–250 yields 100–200.
                        if (period.ProtectionStoppedTimestamp > periodEnd)
                        {
                            period.ProtectionStoppedTimestamp = periodEnd;
                        }

                        if (period.ProtectionStartedTimestamp < periodStart)
                        {
                            period.ProtectionStartedTimestamp = periodStart;
                        }

                        yield return period;
                    }
                }
            }
        }

        /// <see cref="IProtectionPeriodsManager.SaveProtectionPeriodsReportToFile(Guid?, DateTime?, DateTime?)"/>
        public TaskInfo SaveProtectionPeriodsReportToFile(Guid? tenantId, DateTime? periodStart, DateTime? periodEnd)
        {
            // Only starts the task and returns its TaskInfo; the blueprint writes the report. The
            // lifetime passed to the task comes from ProtectionReportsLifetime.
            ThrowIfNotInitialized();

            return _taskManager.StartTask<SaveProtectionReportToFileBlueprint, SaveProtectionReportToFileParameters, SaveProtectionReportTaskResult, SaveProtectionReportToFileRollbackInfo>(
                TaskAccessPolicy.NoRestrictions,
                new SaveProtectionReportToFileParameters() { TenantId = tenantId, PeriodStart = periodStart, PeriodEnd = periodEnd,},
                lifetime: _configDataProvider.Multitenancy.ProtectionReportsLifetime);
        }

        /// <see cref="IProtectionPeriodsManager.UpdateAgentProtectionPeriods"/>
        public void UpdateAgentProtectionPeriods(
            AgentProtectionPeriodList agentProtectionPeriods,
            IDictionary<Guid, VirtualMachineInfo> vmBiosIdToVmInfo,
            IDictionary<Guid, TenantInfo> vmBiosIdToTenantInfo)
        {
            // Nothing is written until every agent's periods have been built and validated. An
            // invalid list throws before SaveToDatabase is reached.
            ThrowIfNotInitialized();

            // Periods are grouped by the VM BIOS id string so that each agent's list can be
            // sorted, checked for overlaps and merged on its own.
            Dictionary<string, List<Model.ProtectionPeriods.AgentProtectionPeriod>> periodsByBiosId = new Dictionary<string, List<Model.ProtectionPeriods.AgentProtectionPeriod>>();
            // A null Agents list is treated as empty, which leads to the "nothing to save" path.
            foreach (AgentInfo agent in agentProtectionPeriods.Agents ?? new List<AgentInfo>())
            {
                Guid agentUuid = agent.AgentUuid;
                string agentBiosId = agentUuid.ToString();
                string agentName;
                TenantInfo tenant = null;

                // The name is looked up in three steps: first the supplied VM map, then the
                // inventory of every infrastructure, and otherwise it stays null.
                if (vmBiosIdToVmInfo.TryGetValue(agentUuid, out VirtualMachineInfo vmInfo))
                {
                    agentName = vmInfo.Name;
                }
                else
                {
                    _logger.Warn($"The agent with BiosId='{agentBiosId}' was not found in the list of tenant virtual machines");
                    if (TryFindMachineByUuid(agentUuid, out InventoryObject vmInventory))
                    {
                        agentName = vmInventory.Properties[PropertyKey.Name];
                    }
                    else
                    {
                        _logger.Warn($"The agent with BiosId='{agentBiosId}' was not found in the inventory");
                        agentName = null;
                    }
                }

                // When no tenant is found, tenant stays null, so TenantId and TenantName are
                // stored as null and the tenant-change adjustment below is skipped.
                if (!vmBiosIdToTenantInfo.TryGetValue(agentUuid, out tenant))
                {
                    _logger.Warn($"The agent with BiosId='{agentBiosId}' was not found in the inventory");
                }

                foreach(Daldario.Virtualization.MultiTenancy.Interfaces.Models.AgentProtectionPeriod period in agent.ProtectionInfo)
                {
                    // A tick is PollPeriod seconds long. Example: PollPeriod 60 with StartTick 3
                    // gives a start 180 s after agentProtectionPeriods.Start.
                    TimeSpan startOffset = TimeSpan.FromSeconds(period.StartTick * agentProtectionPeriods.PollPeriod);
                    DateTime periodStart = agentProtectionPeriods.Start + startOffset;

                    var dbAgentProtectionPeriod = new Model.ProtectionPeriods.AgentProtectionPeriod
                    {
                        TenantId = tenant?.Id,
                        TenantName = tenant?.Name,
                        VmId = agentBiosId,
                        VmName = agentName,
                        ProtectionStartedTimestamp = TimeUtils.DateTimeToUnixTimestampUtc(periodStart),
                    };

                    // With the same example, TicksCount 2 adds 120 s, so the period ends 300 s
                    // after Start.
                    TimeSpan protectionDuration = TimeSpan.FromSeconds(period.TicksCount * agentProtectionPeriods.PollPeriod);
                    DateTime periodEnd = periodStart + protectionDuration;

                    dbAgentProtectionPeriod.ProtectionStoppedTimestamp = TimeUtils.DateTimeToUnixTimestampUtc(periodEnd);

                    // For complete tenants, the last change to the tenant marks when protection
                    // could begin (enabled) or end (disabled).
                    if (dbAgentProtectionPeriod.TenantId != null && tenant != null && tenant.Type == TenantType.Complete)
                    {
                        // The tenant's last update time is converted to the same Unix-timestamp
                        // unit as the period so the two can be compared.
                        var tenantModifiedTimestamp = TimeUtils.DateTimeToUnixTimestampUtc(tenant.UpdatedTime);

                        // An update strictly inside the period cuts it: an active tenant starts
                        // protection at the update, and any other status ends it there. Example:
                        // for 1000–2000 with an update at 1500, active gives 1500–2000 and
                        // otherwise 1000–1500.
                        if (tenantModifiedTimestamp > dbAgentProtectionPeriod.ProtectionStartedTimestamp &&
                            tenantModifiedTimestamp < dbAgentProtectionPeriod.ProtectionStoppedTimestamp)
                        {
                            if (tenant.Status == TenantStatus.Active)
                            {
                                dbAgentProtectionPeriod.ProtectionStartedTimestamp = tenantModifiedTimestamp;
                            }
                            else
                            {
                                dbAgentProtectionPeriod.ProtectionStoppedTimestamp = tenantModifiedTimestamp;
                            }
                        }
                        else if ((tenant.Status == TenantStatus.Active && tenantModifiedTimestamp >= dbAgentProtectionPeriod.ProtectionStoppedTimestamp) ||
                            (tenant.Status == TenantStatus.Inactive && tenantModifiedTimestamp <= dbAgentProtectionPeriod.ProtectionStartedTimestamp))
                        {
                            // The period is dropped entirely when an active tenant was updated at
                            // or after its end, or an Inactive tenant at or before its start.
                            // Example: for 1000–2000, active with an update at 2000 is skipped.
                            continue;
                        }
                    }

                    // A list is created only when a period is kept, so every list handed to
                    // SaveToDatabase holds at least one period.
                    if (!periodsByBiosId.TryGetValue(agentBiosId, out List<Model.ProtectionPeriods.AgentProtectionPeriod> periodsOfCurrentAgent))
                    {
                        periodsOfCurrentAgent = new List<Model.ProtectionPeriods.AgentProtectionPeriod>();
                        periodsByBiosId[agentBiosId] = periodsOfCurrentAgent;
                    }

                    periodsOfCurrentAgent.Add(dbAgentProtectionPeriod);
                }
            }

            foreach (List<Model.ProtectionPeriods.AgentProtectionPeriod> periods in periodsByBiosId.Values)
            {
                // Sorting by start lets the check compare only neighbouring periods, and it lets
                // SaveToDatabase treat the first period as the earliest one.
                periods.Sort((first, second) => first.ProtectionStartedTimestamp.CompareTo(second.ProtectionStartedTimestamp));
                // A throw here leaves the database untouched, because saving happens only after
                // every agent has passed the check.
                ThrowIfAgentProtectionPeriodsSortedListInvalid(periods);
            }

            // The poll period, in seconds like the timestamps, becomes the gap tolerance used when
            // merging.
            SaveToDatabase(periodsByBiosId, agentProtectionPeriods.PollPeriod);
        }

        /// <summary>
        /// Cancels both periodic tasks and blocks until they finish. A call before Initialize does
        /// nothing.
        /// </summary>
        public void Stop()
        {
            if (!IsInitialized)
            {
                return;
            }

            _cancellationTokenSource.Cancel();

            // Task.WaitAll rethrows task failures as an AggregateException. In that case the trace
            // and the reset of IsInitialized below are not reached.
            Task.WaitAll(_backgroundTasks.ToArray());

            _logger.Trace($"{nameof(ProtectionPeriodsManager)} has stopped");

            IsInitialized = false;
        }

        #endregion
        /// <summary>
        /// Writes each agent's new periods, which are sorted by start, into the periods database,
        /// merging them with stored rows of the same tenant and VM that overlap them or lie less
        /// than pollPeriod away.
        /// </summary>
        private void SaveToDatabase(Dictionary<string, List<Model.ProtectionPeriods.AgentProtectionPeriod>> periodsByBiosId, uint pollPeriod)
        {
            // Returns before any session is opened when nothing is to be saved.
            if (!periodsByBiosId.Any())
            {
                _logger.Info("There are no protection periods to save");
                return;
            }

            // All agents share one transaction committed at the end, so an exception for any agent
            // leaves every agent unsaved when the uncommitted transaction is disposed.
            using (IStatelessSession session = _periodsFactory.OpenStatelessSession())
            using (ITransaction tx = session.BeginTransaction())
            {
                foreach (var agentPeriods in periodsByBiosId)
                {
                    // Guard for empty lists; the lists built by UpdateAgentProtectionPeriods
                    // always hold at least one period.
                    if (!agentPeriods.Value.Any())
                    {
                        _logger.Info($"No protection periods for '{agentPeriods.Key}'");
                        continue;
                    }

                    // Because the list is sorted, the first period has the earliest start. Only
                    // stored rows of this tenant and VM that stop later than pollPeriod before
                    // that start can be merged. Example: pollPeriod 60 and start 1000 load rows
                    // stopping after 940.
                    Model.ProtectionPeriods.AgentProtectionPeriod firstPeriod = agentPeriods.Value.First();
                    var savedPeriodsOfAgent = session.CreateCriteria<Model.ProtectionPeriods.AgentProtectionPeriod>()
                        .Add(Restrictions.Eq(nameof(Model.ProtectionPeriods.AgentProtectionPeriod.TenantId), firstPeriod.TenantId))
                        .Add(Restrictions.Eq(nameof(Model.ProtectionPeriods.AgentProtectionPeriod.VmId), firstPeriod.VmId))
                        .Add(Restrictions.Gt(nameof(Model.ProtectionPeriods.AgentProtectionPeriod.ProtectionStoppedTimestamp), firstPeriod.ProtectionStartedTimestamp - pollPeriod))
                        .List<Model.ProtectionPeriods.AgentProtectionPeriod>();

                    // Tells whether the loop below used up every new period or stopped early at
                    // one that lies beyond all stored data.
                    var allPeriodsProcessed = true;
                    using (List<Model.ProtectionPeriods.AgentProtectionPeriod>.Enumerator enumerator = agentPeriods.Value.GetEnumerator())
                    {
                        Model.ProtectionPeriods.AgentProtectionPeriod newPeriod = null;
                        while (enumerator.MoveNext())
                        {
                            newPeriod = enumerator.Current;
                            // Once no stored row stops after this period's start, this period and
                            // all later ones lie after the stored data. The loop breaks with
                            // newPeriod still set, and the code after the loop handles it.
                            if (!savedPeriodsOfAgent.Any(x => x.ProtectionStoppedTimestamp > newPeriod.ProtectionStartedTimestamp))
                            {
                                allPeriodsProcessed = false;
                                break;
                            }

                            // Merge candidates are same-tenant rows whose range, widened by
                            // pollPeriod on each side, overlaps the new period. Example:
                            // pollPeriod 60 and new 1000–2000 take stored 900–1050 and 2050–2200,
                            // but not 2100–2200 (2100 < 2060 is false).
                            var periodsToMerge = savedPeriodsOfAgent
                                .Where(x =>
                                    x.ProtectionStoppedTimestamp > newPeriod.ProtectionStartedTimestamp - pollPeriod &&
                                    x.ProtectionStartedTimestamp < newPeriod.ProtectionStoppedTimestamp + pollPeriod &&
                                    x.TenantId == newPeriod.TenantId)
                                .ToList();

                            if (periodsToMerge.Count > 0)
                            {
                                // The merged row spans from the earliest start to the latest stop.
                                // Example: 900–1050 merged with 1000–2000 gives 900–2000.
                                ulong startTimestampAfterMerge = periodsToMerge.Append(newPeriod).Min(x => x.ProtectionStartedTimestamp);
                                ulong? stopTimestampAfterMerge = periodsToMerge.Append(newPeriod).Max(x => x.ProtectionStoppedTimestamp);

                                // Merged rows are deleted and taken out of the in-memory list. The
                                // widened new period is added back, so later new periods in this
                                // loop can merge with it.
                                foreach(Model.ProtectionPeriods.AgentProtectionPeriod periodToMerge in periodsToMerge)
                                {
                                    session.Delete(periodToMerge);
                                    savedPeriodsOfAgent.Remove(periodToMerge);
                                }

                                newPeriod.ProtectionStartedTimestamp = startTimestampAfterMerge;
                                newPeriod.ProtectionStoppedTimestamp = stopTimestampAfterMerge;
                                savedPeriodsOfAgent.Add(newPeriod);
                            }

                            // The new period is inserted whether or not it absorbed stored rows.
                            session.Insert(newPeriod);
                        }

                        // Every new period was handled inside the loop, so the agent is done.
                        if (allPeriodsProcessed)
                        {
                            continue;
                        }

                        // Here, no stored row stops after newPeriod starts, so the subtraction
                        // below cannot go negative. Same-tenant rows that stopped less than
                        // pollPeriod earlier are extended instead. Example: pollPeriod 60, stored
                        // stop 1000 and new 1030–1500 give a gap of 30, so the stored row now ends
                        // at 1500.
                        var shouldInsertPeriod = true;
                        foreach (var savedPeriod in savedPeriodsOfAgent)
                        {
                            if (newPeriod.ProtectionStartedTimestamp - savedPeriod.ProtectionStoppedTimestamp < pollPeriod &&
                                savedPeriod.TenantId == newPeriod.TenantId)
                            {
                                // Every matching stored row is extended and updated, and in that
                                // case the new period is not inserted.
                                savedPeriod.ProtectionStoppedTimestamp = newPeriod.ProtectionStoppedTimestamp;
                                session.Update(savedPeriod);
                                shouldInsertPeriod = false;
                            }
                        }

                        if (shouldInsertPeriod)
                        {
                            session.Insert(newPeriod);
                        }

                        // The remaining new periods all start after the stored data. They are
                        // inserted as they are, without merging with each other.
                        while (enumerator.MoveNext())
                        {
                            session.Insert(enumerator.Current);
                        }
                    }
                }

                // The single commit makes all agents' inserts, updates and deletes permanent
                // together.
                tx.Commit();
            }
        }

        /// <summary>
        /// Expects a list sorted by start. Each period must stop no later than the next one starts,
        /// and touching is allowed. Example: 100–200 then 200–300 passes; 100–201 then 200–300
        /// throws.
        /// </summary>
        private void ThrowIfAgentProtectionPeriodsSortedListInvalid(List<Model.ProtectionPeriods.AgentProtectionPeriod> protectionPeriods)
        {
            for (int i = 0; i < protectionPeriods.Count - 1; i++)
            {
                if (protectionPeriods[i].ProtectionStoppedTimestamp > protectionPeriods[i + 1].ProtectionStartedTimestamp)
                {
                    throw new MultiTenancyProtectionPeriodsInvalidException("Agent protection periods info is invalid: one or more tick take part in several periods");
                }
            }
        }

        /// <summary>
        /// Runs periodically from Initialize and deletes, in one bulk HQL statement, every period
        /// that stopped before the current time minus MaxAgentProtectionPeriodRecordAge.
        /// </summary>
        internal void RemoveOldAgentProtectionPeriodsRecords()
        {
            using (IStatelessSession session = _periodsFactory.OpenStatelessSession())
            using (ITransaction tx = session.BeginTransaction())
            {
                // The cutoff is bound as a positional parameter and not built into the query text.
                session.CreateQuery($"DELETE AgentProtectionPeriod period WHERE period.ProtectionStoppedTimestamp < ?")
                    .SetParameter(0, TimeUtils.DateTimeToUnixTimestampUtc(DateTime.Now - MaxAgentProtectionPeriodRecordAge))
                    .ExecuteUpdate();

                tx.Commit();
            }
        }

        /// <summary>
        /// Deletes a report's file and database record when the task manager no longer knows the
        /// creating task, or when that task is neither executing nor completed. A report therefore
        /// stays while its task is running or completed and still retrievable.
        /// </summary>
        private void RemoveOldTenantProtectionReportsFiles()
        {
            ReportInfo[] reports;
            // All records are read with a short-lived session. Each deletion then opens its own
            // session and transaction, so one report's failure does not undo another's.
            using (IStatelessSession session = _factory.OpenStatelessSession())
            {
                reports = session.Query<ReportInfo>().ToArray();
            }

            foreach (ReportInfo report in reports)
            {
                if (!_taskManager.TryGetTask(report.CreationTaskId, out TaskInfo creatingTask) ||
                    (!creatingTask.State.IsExecuting() && creatingTask.State != TaskState.Completed))
                {
                    // Failures are logged per report, and the loop goes on. The file is deleted
                    // before the record, so a failed record delete leaves the record in place for
                    // the next run to try again.
                    try
                    {
                        File.Delete(Path.Combine(_configDataProvider.Multitenancy.ProtectionPeriodsReportsFolderPath, report.FileName));
                        using (IStatelessSession session = _factory.OpenStatelessSession())
                        using (ITransaction tx = session.BeginTransaction())
                        {
                            session.Delete(report);
                            tx.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Cannot delete report file or report database record");
                    }
                }
            }
        }

        /// <summary>
        /// Searches the balancing view of every infrastructure in the order returned, and the first
        /// machine found with the UUID wins.
        /// </summary>
        private bool TryFindMachineByUuid(Guid uuid, out InventoryObject foundMachine)
        {
            foreach (var infrastructure in _infrastructuresManager
                                                .GetInfrastructures()
                                                .Select(x => x.InfrastructureForBalancing))
            {
                if (infrastructure.TryGetMachine(uuid, out var machine))
                {
                    foundMachine = machine;
                    return true;
                }
            }

            foundMachine = null;
            return false;
        }

        /// <summary>
        /// The public operations call this first. In GetAgentProtectionPeriods it runs only once
        /// enumeration begins.
        /// </summary>
        private void ThrowIfNotInitialized()
        {
            if (!IsInitialized)
            {
                throw new ServiceNotStartedYetException(GetType().Name);
            }
        }
    }
