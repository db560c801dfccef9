/*
 * Stage blueprint whose rollback deletes a tenant's VKsc, VKsc user and tenant record, using the
 * tenant id from the rollback info. Each removal runs in its own try block, so a failure is logged
 * and does not stop the removals after it.
 */
using System;
using System.Threading.Tasks;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Interfaces;


namespace Daldario.Virtualization.MultiTenancy.Core.Tasks;

public class CreateDbEntriesStageBlueprint : TaskStageBlueprintBase<CreateDbEntriesStageRollbackInfo>
{
    private readonly ITenantsDataProvider _tenantsDataProvider;

    public CreateDbEntriesStageBlueprint(ITenantsDataProvider tenantsDataProvider, IComponentLogger parentLogger)
        : base(parentLogger.CreateChildLogger(typeof(CreateDbEntriesStageBlueprint)))
    {
        _tenantsDataProvider = tenantsDataProvider;
    }

    protected override async Task RollbackAsyncCore(ITaskToken taskToken, CreateDbEntriesStageRollbackInfo parameter)
    {
        // The rest of the body is synchronous; the await only makes the method a genuine async
        // method.
        await Task.CompletedTask;

        var tenantId = parameter.TenantId;

        try
        {
            _tenantsDataProvider.RemoveTenantVKsc(tenantId);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"{nameof(CreateDbEntriesStageBlueprint)}: RemoveTenantVKsc failed");
        }

        try
        {
            _tenantsDataProvider.RemoveTenantVKscUser(tenantId);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"{nameof(CreateDbEntriesStageBlueprint)}: RemoveTenantVKscUser failed");
        }

        try
        {
            // The tenant record is removed last, after the VKsc and VKsc user entries that are
            // looked up by its id.
            _tenantsDataProvider.RemoveTenantByUid(tenantId);
        }
        catch (Exception e)
        {
            _logger.Error(e, $"{nameof(CreateDbEntriesStageBlueprint)}: RemoveTenantByUid failed");
        }
    }
}
