/*
 * Deletes a tenant as a staged task. Under a per-tenant-id lock it unregisters the tenant's VMs,
 * can remove the tenant's vKSC, vKSC user and KSC groups, then deletes the stored vKSC, user and
 * tenant records and notifies the sink. Each step reports a named stage to the execution token
 * before it runs. KSC objects that are already gone are only logged as warnings. A missing tenant,
 * or an unconfigured KSC service, becomes a TaskFailedException with a matching error code.
 */
using System;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.VIIS.Logging;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using ErrorCode = ErrorResponse.ErrorCode;
using TenantNotFoundException = Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions.TenantNotFoundException;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    /// <summary>
    /// Task blueprint to delete a tenant.
    /// </summary>
    public class DeleteTenantTaskBlueprint : StagedTaskBlueprintBase<DeleteTenantTaskBlueprint.TaskParameters, DeleteTenantTaskResult>
    {
        /// <summary>
        /// Injected by the constructor. The KSC manager acts on the server, while the data provider
        /// and storage hold the tenant records and the shared group id.
        /// </summary>
        private readonly IKscManager _kscManager;
        private readonly IMultiTenancyManager _multiTenancyManager;
        private readonly ITenantsDataProvider _tenantsDataProvider;
        private readonly IMultitenancyStorage _storage;
        private readonly IMultiTenancyLockService _lockService;
        private readonly IMultiTenancyImplNotificationSink _implNotificationSink;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteTenantTaskBlueprint"/> class.
        /// </summary>
        /// <param name="stageBlueprintInstantiator">The task stage blueprint instantiator.</param>
        /// <param name="kscManager">The KSC manager.</param>
        /// <param name="multiTenancyManager">The multi tenancy manager.</param>
        /// <param name="tenantsDataProvider">The tenants data provider.</param>
        /// <param name="storage">The storage.</param>
        /// <param name="lockService">The lock service.</param>
        /// <param name="implNotificationSink">The notification sink.</param>
        /// <param name="parentLogger">The logger.</param>
        public DeleteTenantTaskBlueprint(
            ITaskStageBlueprintInstantiator stageBlueprintInstantiator,
            IKscManager kscManager,
            IMultiTenancyManager multiTenancyManager,
            ITenantsDataProvider tenantsDataProvider,
            IMultitenancyStorage storage,
            IMultiTenancyLockService lockService,
            IMultiTenancyImplNotificationSink implNotificationSink,
            IComponentLogger parentLogger)
            : base(stageBlueprintInstantiator, parentLogger.CreateChildLogger(typeof(DeleteTenantTaskBlueprint)))
        {
            _kscManager = kscManager;
            _multiTenancyManager = multiTenancyManager;
            _tenantsDataProvider = tenantsDataProvider;
            _storage = storage;
            _lockService = lockService;
            _implNotificationSink = implNotificationSink;
        }

        /// <inheritdoc />
        protected override async Task<DeleteTenantTaskResult> InvokeAsyncCore(StagedTaskExecutionToken<TaskParameters> executionToken)
        {
            try
            {
                var parameters = executionToken.Parameter;
                // The id lock is held until the try block is left, so every step below, the
                // notification included, runs before another holder of the same id can proceed.
                // MultiTenancyLockService compares ids case-insensitively. The lock is released
                // before the catch clauses rethrow.
                using var tenantIdLock = await _lockService.GetTenantIdLock(parameters.TenantId);
                // Read only after the lock is held, so the tenant seen here is the one the later
                // steps delete.
                var tenantInfo = _multiTenancyManager.GetTenant(parameters.TenantId);

                executionToken.ReportStage("RemovingVms");
                // VMs are unregistered before anything else. A VM that is no longer found only
                // logs a warning, and the loop continues with the next one.
                foreach (var virtualMachineInfo in _multiTenancyManager.GetTenantVirtualMachines(tenantInfo.Id))
                {
                    try
                    {
                        _multiTenancyManager.UnregisterVirtualMachineFromTenantByVmId(tenantInfo.Id, virtualMachineInfo.Id);
                    }
                    catch (MultiTenancyVmNotFoundException e)
                    {
                        _logger.Warn(e, "Can't find the VM to be removed");
                    }
                }

                // Simple tenants have no vKSC, user or groups of their own, so for them only
                // the tenant record is removed.
                if (tenantInfo.Type != Interfaces.Models.TenantType.Simple)
                {
                    if (parameters.RemoveTenantArtifacts)
                    {
                        executionToken.ReportStage("RemovingVKsc");
                        try
                        {
                            // VKsc.Id is nullable and .Value throws when it is unset, so a
                            // non-simple tenant reaching this point needs a vKSC id.
                            await _kscManager.RemoveVirtualServer(VirtualServerId.FromInt(tenantInfo.VKsc.Id.Value));
                        }
                        catch (KscServiceNotFoundException e)
                        {
                            _logger.Warn(e, "Can't find the vKSC to be removed");
                        }

                        executionToken.ReportStage("RemovingVKscUser");
                        try
                        {
                            await _kscManager.DeleteUser(UserId.FromInt(tenantInfo.VKsc.User.Id));
                        }
                        catch (KscServiceNotFoundException e)
                        {
                            _logger.Warn(e, "Can't find the user to be removed");
                        }

                        executionToken.ReportStage("RemovingTenantGroup");
                        try
                        {
                            await _kscManager.RemoveGroup(KscGroupId.FromInt(tenantInfo.TenantGroupId), RemoveGroupOptions.Recursively);
                        }
                        catch (KscServiceNotFoundException e)
                        {
                            _logger.Warn(e, "Can't find the tenant group to be removed");
                        }

                        executionToken.ReportStage("RemovingMultiTenancyGroup");
                        // This lock is held to the end of the RemoveTenantArtifacts block and
                        // released before the stored records are removed. It serialises use of the
                        // shared group id read from storage.
                        using var lockMultiTenancyGroup = await _lockService.MultiTenancyGroupLock.LockAsync();
                        var multiTenancyGroupId = _storage.MultitenancyGroupId;
                        // A null id means no multitenancy group is recorded, so its removal is
                        // skipped.
                        if (multiTenancyGroupId != null)
                        {
                            try
                            {
                                // Unlike the recursive removal of the tenant group above, this
                                // removal keeps user-created folders.
                                await _kscManager.RemoveGroup(multiTenancyGroupId, RemoveGroupOptions.KeepUserCreatedFolders);
                            }
                            catch (KscServiceNotFoundException e)
                            {
                                _logger.Warn(e, "Can't find the multitenancy group to be removed");
                            }
                        }
                    }

                    // These records are removed whether or not the KSC artifacts were. With
                    // RemoveTenantArtifacts false, the vKSC and user stay on the server, but the
                    // tenant no longer refers to them.
                    executionToken.ReportStage("RemovingTenantVKsc");
                    _tenantsDataProvider.RemoveTenantVKsc(tenantInfo.Id);

                    executionToken.ReportStage("RemovingTenantVKscUser");
                    _tenantsDataProvider.RemoveTenantVKscUser(tenantInfo.Id);
                }

                executionToken.ReportStage("RemovingTenant");
                try
                {
                    // The data provider's not-found exception is rewrapped so the outer handler
                    // reports it as VIRMT_TenantWithSpecifiedIdNotFound.
                    _tenantsDataProvider.RemoveTenantByUid(tenantInfo.Id);
                }
                catch (TenantNotFoundException e)
                {
                    throw new MultiTenancyTenantNotFoundException(e.TenantId, e);
                }

                // Reached only after the tenant record is gone; any earlier throw skips the
                // notification.
                _implNotificationSink.OnTenantRemoved(tenantInfo);

                return new DeleteTenantTaskResult
                {
                    Name = tenantInfo.Name,
                    UserData = tenantInfo.UserData
                };
            }
            catch (MultiTenancyTenantNotFoundException e)
            {
                // Any MultiTenancyTenantNotFoundException from the try block, including the
                // rewrapped one above, ends the task with this code. Exceptions not caught here
                // propagate unchanged.
                throw new TaskFailedException(ErrorCode.VIRMT_TenantWithSpecifiedIdNotFound, e);
            }
            catch (KscServiceNotConfiguredException e)
            {
                // The inner catches only handle not-found errors, so a not-configured KSC service
                // at any step lands here.
                throw new TaskFailedException(ErrorCode.KSC_ServiceNotConfigured, e);
            }

        }

        /// <summary>
        /// Input for one run. TenantId selects the tenant to delete. When RemoveTenantArtifacts is
        /// false, the vKSC, its user and the KSC groups are left in place, but the tenant's stored
        /// records are still deleted.
        /// </summary>
        public class TaskParameters
        {
            public string TenantId { get; set; }
            public bool RemoveTenantArtifacts { get; set; }

            public TaskParameters(string tenantId, bool removeTenantArtifacts)
            {
                TenantId = tenantId;
                RemoveTenantArtifacts = removeTenantArtifacts;
            }

        }
    }
}
