/*
 * Contract for storing tenants and their related records: each tenant's VKsc and VKscUser entries,
 * report infos and virtual machines. Tenants and their children are found and removed by the
 * tenant's string uid, while report infos and virtual machines are deleted by numeric id. The Add
 * methods for VKsc, VKscUser and virtual machines take the owning Tenant object rather than its
 * uid.
 */
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using System.Collections.Generic;

namespace Daldario.Virtualization.MultiTenancy.Interfaces
{
    public interface ITenantsDataProvider
    {
        Tenant AddTenant(Tenant tenant);

        VKsc AddVKsc(Tenant tenant, VKsc vKsc);

        VKscUser AddVKscUser(Tenant tenant, VKscUser vKscUser);

        void RemoveTenantByUid(string tenantId);

        void RemoveTenantVKsc(string tenantId);

        void RemoveTenantVKscUser(string tenantId);

        List<Tenant> GetTenants();

        Tenant GetTenantByUid(string tenantId);

        VKsc GetVKsc(string tenantId);

        VKscUser GetVKscUser(string tenantId);

        /// <summary>
        /// The flag selects activation when true and deactivation when false.
        /// </summary>
        void ActivateTenant(string tenantId, bool activate);

        ReportInfo AddReportInfo(ReportInfo reportInfo);

        ReportInfo GetReportInfo(string reportId);

        void RemoveReportInfo(ulong id);

        VirtualMachine GetVirtualMachineByBiosId(string biosId);

        VirtualMachine GetVirtualMachine(string tenantId, string vmId);

        List<VirtualMachine> GetVirtualMachines(string tenantId);

        void AddTenantVirtualMachine(Tenant tenant, VirtualMachine vm);

        void DeleteVirtualMachine(ulong id);
    }
}
