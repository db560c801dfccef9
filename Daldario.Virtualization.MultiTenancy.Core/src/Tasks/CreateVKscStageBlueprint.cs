/*
 * Undoes the vKSC stage of tenant creation by removing the virtual server from KSC. The server
 * index from the rollback info is used when it is present. Otherwise the servers in the tenant
 * group are listed and the one named after the tenant is chosen. That second path covers a failure
 * between the two reports made around AddVirtualServer.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public class CreateVKscStageBlueprint : TaskStageBlueprintBase<CreateVKscStageRollbackInfo>
    {
        private readonly IKscManager _kscManager;

        public CreateVKscStageBlueprint(IKscManager kscManager, IComponentLogger parentLogger)
            : base(parentLogger.CreateChildLogger(typeof(CreateVKscStageBlueprint)))
        {
            _kscManager = kscManager;
        }

        protected override async Task RollbackAsyncCore(ITaskToken taskToken, CreateVKscStageRollbackInfo parameter)
        {
            VirtualServerId virtualServerId;
            if (parameter.VKscIndex != null)
            {
                virtualServerId = VirtualServerId.FromInt(parameter.VKscIndex.Value);
            }
            else
            {
                var multiTenancyGroupId = KscGroupId.FromInt(parameter.TenantGroupId.Value);
                var virtualServers = await _kscManager.GetVirtualServers(multiTenancyGroupId)
                                        .ConfigureAwait(false);
                // Single needs exactly one server with the tenant's name in that group. With none
                // or several it throws, and no server is removed.
                virtualServerId = VirtualServerId.FromInt(virtualServers.Single(x => x.Name == parameter.TenantName).Index);
            }
            await _kscManager.RemoveVirtualServer(virtualServerId).ConfigureAwait(false);
        }
    }
}
