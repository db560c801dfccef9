/*
 * Undoes the vKSC-user stage of tenant creation by deleting the user from KSC. A user id in the
 * rollback info is deleted directly. Otherwise the users of the vKSC are listed and the one with
 * the saved name is deleted. If no user has that name, a warning is logged and nothing is deleted.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using System.Linq;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public class CreateVKscUserStageBlueprint : TaskStageBlueprintBase<CreateVKscUserStageRollbackInfo>
    {
        private readonly IKscManager _kscManager;

        public CreateVKscUserStageBlueprint(IKscManager kscManager, IComponentLogger parentLogger)
            : base(parentLogger.CreateChildLogger(typeof(CreateVKscUserStageBlueprint)))
        {
            _kscManager = kscManager;
        }

        protected override async Task RollbackAsyncCore(ITaskToken taskToken, CreateVKscUserStageRollbackInfo parameter)
        {
            UserId userId;
            if (parameter.UserId != null)
            {
                userId = UserId.FromInt(parameter.UserId.Value);
            }
            else
            {   
                var multiTenancyVirtualServerId = VirtualServerId.FromInt(parameter.VKscId.Value);
                var allUsers = await _kscManager.GetUsers(UserId.AllUsers, multiTenancyVirtualServerId).ConfigureAwait(false);
                // SingleOrDefault returns null when no user matches and throws when several users
                // share the name.
                var user = allUsers.SingleOrDefault(x => x.Name == parameter.UserName);
                if (user == null)
                {
                    _logger.Warn($"{nameof(CreateVKscUserStageBlueprint)}: " +
                        $"No user with name '{parameter.UserName}' was found, skipping");
                    // Returning here lets the rollback finish when the user was never created.
                    return;
                }
                userId = UserId.FromInt(user.Id);
            }
            await _kscManager.DeleteUser(userId).ConfigureAwait(false);
        }
    }
}
