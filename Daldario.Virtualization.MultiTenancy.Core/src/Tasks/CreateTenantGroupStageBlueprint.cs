/*
 * Undoes the tenant-group stage of tenant creation by removing that group from KSC. If the
 * rollback info holds the group id, that id is removed directly. If only the first report was
 * made, the group is looked up by tenant name under the multi-tenancy group, and the id KSC
 * returns is removed.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public class CreateTenantGroupStageBlueprint : TaskStageBlueprintBase<CreateTenantGroupStageRollbackInfo>
    {
        private readonly IKscManager _kscManager;

        public CreateTenantGroupStageBlueprint(IKscManager kscManager, IComponentLogger parentLogger)
            : base(parentLogger.CreateChildLogger(typeof(CreateTenantGroupStageBlueprint)))
        {
            _kscManager = kscManager;
        }

        protected override async Task RollbackAsyncCore(ITaskToken taskToken, CreateTenantGroupStageRollbackInfo parameter)
        {
            KscGroupId ksgGroupId;
            if (parameter.TenantGroupId != null)
            {
                ksgGroupId = KscGroupId.FromInt(parameter.TenantGroupId.Value);
            }
            else
            {
                var multiTenancyGroupId = KscGroupId.FromInt(parameter.MultiTenancyGroupId.Value);
                // This branch relies on MultiTenancyGroupId having a value, since Value throws
                // otherwise.
                ksgGroupId = await _kscManager.GetGroupId(parameter.TenantName, multiTenancyGroupId).ConfigureAwait(false);
            }
            await _kscManager.RemoveGroup(ksgGroupId).ConfigureAwait(false);
        }
    }
}
