/*
 * Runs ProtectionPeriodsManager inside the service host with its own database file. One test seeds
 * that file before the host starts and checks that the start purges records older than their
 * lifetime. The other test stores periods for two tenants, runs the report task for one tenant
 * from a given time, and reads the saved file. Each test calls Start itself, so it can prepare
 * files first.
 */
using Common;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using IntegrationServer.Tests.Service;
using Persistence.NHibernateDatabase.Manager;
using ProtectionPeriods;
using Xunit;
using AgentProtectionPeriod = Daldario.Virtualization.MultiTenancy.Interfaces.Models.AgentProtectionPeriod;

namespace IntegrationServer.Tests.ProtectionPeriods;

/// <summary>
/// ProtectionPeriodsManager with its own database and the report task, joined as the program joins them.
/// </summary>
public sealed class ProtectionPeriodsTests : IDisposable
{
    /// <summary>
    /// A new host is created per test but not started here.
    /// </summary>
    private readonly ServiceTestHost _services = new();

    public void Dispose() => _services.Dispose();

    [Fact]
    public void RecordsOlderThanTheirLifetimeArePurgedOnStart()
    {
        // The database as the program creates it, holding the records before the service starts.
        using (var database = DatabaseFactory.CreateProtectionPeriodsDb(_services.Path("db/periods.db"), ComponentLogger.CreateEmptyLogger()).SessionFactory)
        using (var session = database.OpenStatelessSession())
        {
            // The two records stopped 500 and 1 day ago, one on each side of the 450-day lifetime.
            foreach (var (vm, daysAgo) in new[] { ("old", 500), ("recent", 1) })
            {
                var stopped = TimeUtils.DateTimeToUnixTimestampUtc(DateTime.UtcNow.AddDays(-daysAgo));
                // Each record starts 3600 seconds, one hour, before it stops.
                session.Insert(new Model.ProtectionPeriods.AgentProtectionPeriod { VmId = vm, ProtectionStartedTimestamp = stopped - 3600, ProtectionStoppedTimestamp = stopped });
            }
        }

        // The default records lifetime is 450 days.
        _services.Start();
        var periods = _services.Get<IProtectionPeriodsManager>();
        // The purge is not waited for by Start, so the test polls until one record remains.
        Poll.Until(() => periods.GetAgentProtectionPeriods(null, null, null).Count() == 1);

        Assert.Equal("recent", periods.GetAgentProtectionPeriods(null, null, null).Single().VmId);
    }

    [Fact]
    public async Task ReportOfATenantIsSavedToAFileClippedToThePeriod()
    {
        _services.Start();
        var periods = _services.Get<IProtectionPeriodsManager>();
        var (tenantId, otherTenantId, vm, otherVm) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        // start is midnight UTC ten days ago.
        var start = DateTime.UtcNow.Date.AddDays(-10);
        // Two poll periods of 60 s a tick: each agent was protected for an hour from the start.
        periods.UpdateAgentProtectionPeriods(
            new AgentProtectionPeriodList
            {
                Start = start, PollPeriod = 60, SendPeriod = 60,
                Agents = new[] { vm, otherVm }.Select(uuid => new AgentInfo
                {
                    AgentUuid = uuid, ProtectionInfo = [new AgentProtectionPeriod { StartTick = 0, TicksCount = 60 }]
                }).ToList()
            },
            new Dictionary<Guid, VirtualMachineInfo> { [vm] = new() { Name = "web;1" }, [otherVm] = new() { Name = "db" } },
            new Dictionary<Guid, TenantInfo>
            {
                [vm] = new() { Id = tenantId.ToString(), Name = "acme", Type = TenantType.Simple },
                [otherVm] = new() { Id = otherTenantId.ToString(), Name = "beta", Type = TenantType.Simple }
            });

        // from lies 30 minutes inside the hour-long period, so the report's start is clipped to
        // it. No end time is given, so the report ends where the period ends.
        var from = start.AddMinutes(30);
        var task = await _services.Finished(periods.SaveProtectionPeriodsReportToFile(tenantId, from, null).Id);

        Assert.Equal(TaskState.Completed, task.State);
        var report = _services.Get<ITenantsDataProvider>().GetReportInfo(((SaveProtectionReportTaskResult)task.Result).Id);
        var lines = File.ReadAllLines(_services.Path("reports/" + report.FileName));
        // Only the requested tenant's VM appears. The name "web;1" is quoted because it contains
        // the ';' separator. The end is start plus 60 ticks × 60 s = 1 hour, and both times use
        // the "O" round-trip format.
        Assert.Equal($"{tenantId};acme;{vm};\"web;1\";{from:O};{start.AddHours(1):O}", Assert.Single(lines));
    }
}
