/*
 * Stage blueprint whose rollback undoes creation of the multitenancy group: while holding the
 * group lock, it clears the stored group id and then removes the group from KSC. The group to
 * remove comes from the rollback info when an id was recorded there; otherwise it is looked up by
 * name. A failure to clear the stored id is only logged, but failures in the lookup or the removal
 * propagate out of the rollback.
 */
using System;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Interfaces;


namespace Daldario.Virtualization.MultiTenancy.Core.Tasks;

public class CreateMultiTenancyGroupStageBlueprint : TaskStageBlueprintBase<CreateMultiTenancyGroupStageRollbackInfo>
{
    private readonly IKscManager _kscManager;
    private readonly IMultitenancyStorage _multitenancyStorage;
    private readonly IMultiTenancyLockService _lockService;

    public CreateMultiTenancyGroupStageBlueprint(
        IKscManager kscManager,
        IMultitenancyStorage multitenancyStorage,
        IMultiTenancyLockService lockService,
        IComponentLogger parentLogger)
        : base(parentLogger.CreateChildLogger(typeof(CreateMultiTenancyGroupStageBlueprint)))
    {
        _kscManager = kscManager;
        _multitenancyStorage = multitenancyStorage;
        _lockService = lockService;
    }

    protected override async Task RollbackAsyncCore(
        ITaskToken taskToken,
        CreateMultiTenancyGroupStageRollbackInfo parameter)
    {
        // The lock covers both the storage update and the KSC removal, so other holders of the
        // group lock never see one step done without the other.
        using (await _lockService.MultiTenancyGroupLock.LockAsync())
        {
            try
            {
                // The stored id is cleared before the group is removed, so even if the removal
                // throws, storage no longer points at the group.
                _multitenancyStorage.MultitenancyGroupId = null;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"{nameof(CreateMultiTenancyGroupStageBlueprint)}: " +
                                 $"Unable to clear the multitenancy group id from the database");
            }

            KscGroupId multiTenancyGroupId;
            if (parameter.MultiTenancyGroupId.HasValue)
            {
                multiTenancyGroupId = KscGroupId.FromInt(parameter.MultiTenancyGroupId.Value);
            }
            else
            {
                // When no id was recorded, the group is found by this fixed name.
                multiTenancyGroupId =
                    await _kscManager.GetGroupId("Multitenancy KSV LA").ConfigureAwait(false);
            }

            await _kscManager.RemoveGroup(multiTenancyGroupId, RemoveGroupOptions.AbsoluteRemove)
                .ConfigureAwait(false);
        }
    }
}
