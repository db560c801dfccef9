/*
 * Creates a tenant record only, with no KSC group, virtual server or user. The parameter in the
 * execution token is turned into a tenant, added through the tenants data provider, announced to
 * the notification sink and converted into the task result. No stages are registered or reported,
 * so this task has nothing to roll back. All the work runs synchronously, and the result is
 * returned in an already completed Task.
 */
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Viis.Tasks;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public class CreateSimpleTenantBlueprint : StagedTaskBlueprintBase<CreateTenantInfo, CreateTenantTaskResult>
    {
        private readonly ITenantsDataProvider _tenantsDataProvider;
        private readonly IMultiTenancyImplNotificationSink _implNotificationSink;

        public CreateSimpleTenantBlueprint(ITaskStageBlueprintInstantiator taskStageBlueprintInstantiator, ITenantsDataProvider tenantsDataProvider, IMultiTenancyImplNotificationSink implNotificationSink, IComponentLogger parentLogger)
            : base(taskStageBlueprintInstantiator, parentLogger.CreateChildLogger(typeof(CreateSimpleTenantBlueprint)))
        {
            _tenantsDataProvider = tenantsDataProvider;
            _implNotificationSink = implNotificationSink;
        }

        protected override Task<CreateTenantTaskResult> InvokeAsyncCore(StagedTaskExecutionToken<CreateTenantInfo> executionToken)
        {
            try
            {
                var tenantInfo = executionToken.Parameter;
                _logger.Info($"Start creating simple tenant '{tenantInfo.Name}'");

                // No KSC group is created on this path, so the tenant is stored with
                // KscGroupId.NotFound as its group id.
                var tenant = tenantInfo.CreateTenantInfoToTenant(KscGroupId.NotFound);
                try
                {
                    _tenantsDataProvider.AddTenant(tenant);
                }
                catch (TenantAlreadyExistsException ex)
                {
                    // A duplicate name is wrapped twice: the data-layer exception becomes the
                    // multi-tenancy one here, and the outer catch turns that into a
                    // TaskFailedException with the tenant-name-exists error code.
                    throw new MultiTenancyTenantAlreadyExistsException(ex.TenantName, ex);
                }

                // Listeners are told only after the add succeeded, because a duplicate throws
                // before this line.
                _implNotificationSink.OnTenantAdded(tenant.TenantToTenantInfo());

                var createdTenantTaskResult = tenant.TenantToCreateTenantTaskResult();
                return Task.FromResult(createdTenantTaskResult);
            }
            catch (MultiTenancyTenantAlreadyExistsException e)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.VIRMT_TenantWithSpecifiedNameAlreadyExists, e);
            }
        }
    }
}
