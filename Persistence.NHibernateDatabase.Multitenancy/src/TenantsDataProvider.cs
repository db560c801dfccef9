/*
 * Stores and reads tenants, their VKsc and VKscUser records, report info and virtual machines
 * through NHibernate. Each public call opens its own stateless session, and each write runs in a
 * transaction that is committed only after every step succeeds. A tenant's link to its VKsc,
 * VKscUser or virtual machines is a separate join row (TenantToVKsc, TenantToVKscUser,
 * TenantToVm), inserted after the linked entity and deleted before it. Tenant and VM ids passed in
 * are lowercased before comparison. Private static lookups take the caller's session, so a check
 * and the write that follows it share one transaction.
 */
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using NHibernate;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Persistence.NHibernateDatabase.Multitenancy
{
    public class TenantsDataProvider : ITenantsDataProvider
    {
        /// <summary>
        /// Source of a new stateless session for every call; such sessions keep no cache, so
        /// returned entities are detached and later changes to them are not tracked.
        /// </summary>
        private readonly ISessionFactory _factory;
        /// <summary>
        /// Protected so derived classes can log through the same component logger.
        /// </summary>
        protected readonly IComponentLogger _logger;

        public TenantsDataProvider(ISessionFactory factory, IComponentLogger logger)
        {
            _factory = factory;
            _logger = logger;
            _logger.Debug("An instance of TenantsDataProvider has been created");
        }

        public Tenant AddTenant(Tenant tenant)
        {
            // A null tenant is ignored and null returned, without opening a session.
            if (tenant == null)
            {
                return null;
            }

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Names are matched exactly, without lowercasing; if two stored tenants share the
                // name, SingleOrDefault throws.
                var existing = GetTenantByName(session, tenant.Name);
                if (existing != null)
                {
                    // Thrown before Commit, so disposing the uncommitted transaction rolls it back
                    // and nothing is inserted.
                    throw new TenantAlreadyExistsException(tenant.Name);
                }

                session.Insert(tenant);

                transaction.Commit();

                return tenant;
            }
        }

        public VKsc AddVKsc(Tenant tenant, VKsc vKsc)
        {
            if (vKsc == null)
            {
                return null;
            }

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // The VKsc row is inserted first so the join row inserted next can reference it;
                // tenant must already be stored.
                session.Insert(vKsc);
                var tenantToVKsc = new TenantToVKsc() { Tenant = tenant, VKsc = vKsc };
                session.Insert(tenantToVKsc);

                transaction.Commit();

                return vKsc;
            }
        }

        public VKscUser AddVKscUser(Tenant tenant, VKscUser vKscUser)
        {
            if (vKscUser == null)
            {
                return null;
            }

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Same order as AddVKsc: the user row first, then the join row that points at it.
                session.Insert(vKscUser);
                var tenantToVKscUser = new TenantToVKscUser { Tenant = tenant, VKscUser = vKscUser };
                session.Insert(tenantToVKscUser);

                transaction.Commit();

                return vKscUser;
            }
        }

        public void RemoveTenantByUid(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Looked up inside this transaction with the lowercased id, so the found row is
                // the one deleted.
                var tenant = GetTenantByUid(session, tenantId);
                if (tenant == null)
                {
                    throw new TenantNotFoundException(tenantId);
                }

                // A stateless session applies no NHibernate cascades, so join rows pointing at
                // this tenant are not removed by this call.
                session.Delete(tenant);

                transaction.Commit();
            }
        }

        public void RemoveTenantVKsc(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Single throws when the tenant has no VKsc link or more than one, unlike GetVKsc,
                // which returns null for none.
                var tenantToVKsc = session.Query<TenantToVKsc>().Single(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant());
                // The join row goes first so no link still references the VKsc when it is deleted.
                session.Delete(tenantToVKsc);
                session.Delete(tenantToVKsc.VKsc);

                transaction.Commit();
            }
        }

        public void RemoveTenantVKscUser(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Throws unless exactly one VKscUser link exists for the lowercased id.
                var tenantToVKscUser = session.Query<TenantToVKscUser>().Single(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant());
                session.Delete(tenantToVKscUser);
                session.Delete(tenantToVKscUser.VKscUser);

                transaction.Commit();
            }
        }

        public List<Tenant> GetTenants()
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // Returns every tenant whatever its status; an empty table gives an empty list.
                return session.Query<Tenant>().ToList();
            }
        }

        public Tenant GetTenantByUid(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                return GetTenantByUid(session, tenantId);
            }
        }

        public VKsc GetVKsc(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // Projects the linked VKsc; null when the tenant has no link, and an exception
                // when it has several.
                return session.Query<TenantToVKsc>().Where(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant()).Select(_ => _.VKsc).SingleOrDefault();
            }
        }

        public VKscUser GetVKscUser(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                return session.Query<TenantToVKscUser>().Where(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant()).Select(_ => _.VKscUser).SingleOrDefault();
            }
        }

        public void ActivateTenant(string tenantId, bool activate)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // An HQL bulk update changes the row without loading the entity; for example
                // activate = true writes TenantStatus.Active and the current UTC time.
                var statusResult = session.CreateQuery("UPDATE Tenant SET Status = :status, StatusChangeDate = :changeDate WHERE TenantId = :tenantId")
                    .SetParameter("tenantId", tenantId.ToLowerInvariant())
                    .SetParameter("status", activate ? TenantStatus.Active : TenantStatus.Inactive)
                    .SetParameter("changeDate", DateTime.UtcNow)
                    .ExecuteUpdate();

                // Zero affected rows means no tenant has this lowercased id; throwing before
                // Commit leaves the database unchanged.
                if (statusResult == 0)
                {
                    throw new Exception($"Failed to update status for tenant '{tenantId}'");
                }

                // Several affected rows mean duplicate tenant ids; throwing before Commit rolls
                // the whole update back, so none of them change status.
                if (statusResult > 1)
                {
                    throw new Exception($"More than one entry has been updated for '{tenantId}'");
                }

                transaction.Commit();
            }
        }

        public ReportInfo AddReportInfo(ReportInfo reportInfo)
        {
            if (reportInfo == null)
            {
                return null;
            }

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Insert(reportInfo);

                transaction.Commit();

                return reportInfo;
            }
        }

        public ReportInfo GetReportInfo(string reportId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // ReportId is matched exactly, without lowercasing; more than one match makes
                // SingleOrDefault throw.
                var query = session.CreateQuery("FROM ReportInfo where ReportId = :reportId");

                var result = query.SetParameter("reportId", reportId)
                    .List<ReportInfo>();

                return result.SingleOrDefault();
            }
        }

        public void RemoveReportInfo(ulong id)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Looked up by numeric primary key, not by ReportId.
                var reportInfo = session.Get<ReportInfo>(id);
                session.Delete(reportInfo);

                transaction.Commit();
            }
        }

        public VirtualMachine GetVirtualMachineByBiosId(string biosId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                return GetVirtualMachineByBiosId(session, biosId);
            }
        }

        public VirtualMachine GetVirtualMachine(string tenantId, string vmId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // Both ids are lowercased; returns null when this tenant has no link to that VM.
                var tenantToVm = session.Query<TenantToVm>().SingleOrDefault(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant() && _.VirtualMachine.VmId == vmId.ToLowerInvariant());

                return tenantToVm?.VirtualMachine;
            }
        }

        public List<VirtualMachine> GetVirtualMachines(string tenantId)
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // Returns an empty list when the tenant has no linked virtual machines.
                return session.Query<TenantToVm>().Where(_ => _.Tenant.TenantId == tenantId.ToLowerInvariant()).Select(_ => _.VirtualMachine).ToList();
            }
        }

        public void AddTenantVirtualMachine(Tenant tenant, VirtualMachine vm)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // The duplicate check ignores BiosId casing and runs in the same transaction as
                // the inserts.
                var entity = GetVirtualMachineByBiosId(session, vm.BiosId);
                if (entity != null)
                {
                    throw new VmAlreadyExistsException(vm.BiosId);
                }

                // The VM row is inserted before the join row that references it.
                session.Insert(vm);
                session.Insert(new TenantToVm() { Tenant = tenant, VirtualMachine = vm });

                transaction.Commit();
            }
        }

        public void DeleteVirtualMachine(ulong id)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Found through its tenant link, so a VM row with no TenantToVm link is reported
                // as not found.
                var tenantToVm = session.Query<TenantToVm>().SingleOrDefault(_ => _.VirtualMachine.Id == id);
                if (tenantToVm == null)
                {
                    throw new VmNotFoundException(id);
                }

                // The link is deleted before the VM it points to.
                session.Delete(tenantToVm);
                session.Delete(tenantToVm.VirtualMachine);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Shared by RemoveTenantByUid and GetTenantByUid; throws if more than one tenant has the
        /// lowercased id.
        /// </summary>
        private static Tenant GetTenantByUid(IStatelessSession session, string tenantId)
        {
            var query = session.CreateQuery("FROM Tenant where TenantId = :tenantId");

            var result = query.SetParameter("tenantId", tenantId.ToLowerInvariant()).List<Tenant>();

            return result.SingleOrDefault();
        }

        private static Tenant GetTenantByName(IStatelessSession session, string tenantName)
        {
            var query = session.CreateQuery("FROM Tenant where Name = :tenantName");

            var result = query.SetParameter("tenantName", tenantName).List<Tenant>();

            return result.SingleOrDefault();
        }

        private static VirtualMachine GetVirtualMachineByBiosId(IStatelessSession session, string biosId)
        {
            // Both sides are lowercased, so an argument "AB-01" matches a stored BiosId "ab-01";
            // several matches make SingleOrDefault throw.
            return session.Query<VirtualMachine>().SingleOrDefault(vm => vm.BiosId.ToLowerInvariant() == biosId.ToLowerInvariant());
        }
    }
}
