using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Common;
using Daldario.VIIS.Logging;
using Persistence.NHibernateDatabase;
using Persistence.NHibernateDatabase.Scheme;
using Model.ProtectionPeriods;
using NHibernate.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using SortOrder = Daldario.VIIS.Utils.Utils.SortOrder;
using ProtectionPeriodsTasks = ProtectionPeriods.Tasks;
using Daldario.Viis.Tasks.Interfaces;
using Configuration;

namespace ProtectionPeriods
{
    /// <summary>
    /// Reads, stores and exports per-VM protection periods across tenants.
    /// </summary>
    public interface IProtectionPeriodsManager : IInitializableService
    {
        /// <summary>
        /// Null arguments are passed through unchanged; the report task forwards its optional
        /// tenant and date bounds here as given.
        /// </summary>
        IEnumerable<AgentProtectionPeriodInfo> GetAgentProtectionPeriods(Guid? tenantId, DateTime? periodStart, DateTime? periodEnd);

        /// <summary>
        /// Starts the report task instead of writing the file itself; the returned task info tracks
        /// its progress and result.
        /// </summary>
        TaskInfo SaveProtectionPeriodsReportToFile(Guid? tenantId, DateTime? from, DateTime? to);

        /// <summary>
        /// Saves protection periods to DB
        /// </summary>
        /// <param name="agentProtectionPeriods">Protection periods.</param>
        /// <param name="vmBiosIdToVmInfo">VM BIOS ID to VM info dictionary.</param>
        /// <param name="vmBiosIdToTenantInfo">VM BIOS ID to tenant ID dictionary.</param>
        void UpdateAgentProtectionPeriods(AgentProtectionPeriodList agentProtectionPeriods, IDictionary<Guid, VirtualMachineInfo> vmBiosIdToVmInfo, IDictionary<Guid, TenantInfo> vmBiosIdToTenantInfo);
    }
}
