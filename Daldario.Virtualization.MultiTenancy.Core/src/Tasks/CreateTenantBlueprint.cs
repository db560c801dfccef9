/*
 * Creates a full tenant in order: a tenant group under a shared multi-tenancy KSC group, a virtual
 * KSC server in that group, an administrator user on that server, then the tenant, vKSC and user
 * records in the data provider. InvokeAsyncCore runs these steps under per-name locks. Before each
 * KSC or database change it reports a stage with rollback info, and the stage blueprints
 * registered in the constructor consume that info. The helpers write KSC-assigned ids back into
 * the CreateTenantInfo, and later steps and the final result read them from there. Domain
 * exceptions from any step are mapped to TaskFailedException error codes.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Interfaces.Exceptions;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using Daldario.Viis.Tasks;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.Viis.Tasks.Interfaces.RollbackInfos;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public class CreateTenantBlueprint : StagedTaskBlueprintBase<CreateTenantInfo, CreateTenantTaskResult>
    {
        private readonly IKscManager _kscManager;
        private readonly ITenantsDataProvider _tenantsDataProvider;
        private readonly IMultitenancyStorage _storage;
        private readonly IMultiTenancyLockService _lockService;
        private readonly IMultiTenancyImplNotificationSink _implNotificationSink;

        public CreateTenantBlueprint(
            ITaskStageBlueprintInstantiator stageBlueprintInstantiator,
            IKscManager kscManager,
            ITenantsDataProvider tenantsDataProvider,
            IMultitenancyStorage storage,
            IMultiTenancyLockService lockService,
            IMultiTenancyImplNotificationSink implNotificationSink,
            IComponentLogger parentLogger)
            : base(stageBlueprintInstantiator, parentLogger.CreateChildLogger(typeof(CreateTenantBlueprint)))
        {
            _kscManager = kscManager;
            _tenantsDataProvider = tenantsDataProvider;
            _storage = storage;
            _lockService = lockService;
            _implNotificationSink = implNotificationSink;

            // Each stage type registered here is reported with ReportStage by InvokeAsyncCore or
            // one of its helpers. The name given is the stage's registration key.
            RegisterStage<CreateDbEntriesStageBlueprint>("CreateDbEntries");
            RegisterStage<CreateMultiTenancyGroupStageBlueprint>("CreateMultiTenancyGroup");
            RegisterStage<CreateTenantGroupStageBlueprint>("CreateTenantGroup");
            RegisterStage<CreateVKscStageBlueprint>("CreateVKsc");
            RegisterStage<CreateVKscUserStageBlueprint>("CreateVKscUser");
        }

        protected override async Task<CreateTenantTaskResult> InvokeAsyncCore(StagedTaskExecutionToken<CreateTenantInfo> executionToken)
        {
            var tenantInfo = executionToken.Parameter;

            try
            {
                // Two tasks for the same tenant name, or for the same vKSC user name, run one at a
                // time. The name lock is taken before the user-name lock, and both are held until
                // the result is built.
                using (await _lockService.GetTenantNameLock(tenantInfo.Name))
                using (await _lockService.GetTenantUserNameLock(tenantInfo.VKsc.User.Name))
                {
                    _logger.Info($"Start creating tenant '{executionToken.Parameter.Name}'");

                    var stepNumber = 0;
                    // Progress grows by 12 per step, so the eight Report calls below send 12, 24,
                    // 36 and so on up to 96.
                    Func<int, int> countRatio = step => 12 * step;

                    // Assigned inside the multi-tenancy group lock, then read after the lock is
                    // released by the vKSC step and by the tenant record.
                    KscGroupId tenantGroupId;

                    // KSC operations related with Multi-tenancy group (it may be common for all tenants),
                    // so blocking applies below is required
                    using (await _lockService.MultiTenancyGroupLock.LockAsync())
                    {
                        // First, get or create the tenants' group
                        var multiTenancyGroupId = await GetOrCreateMultiTenancyGroup_NoLock(executionToken).ConfigureAwait(false);
                        executionToken.Report(countRatio(++stepNumber));

                        // Second, create the group for current tenant
                        tenantGroupId = await CreateTenantGroup(tenantInfo, executionToken, multiTenancyGroupId).ConfigureAwait(false);
                        executionToken.Report(countRatio(++stepNumber));
                    }

                    // 3. Create a vKSC (virtual KSC server)
                    await CreateVServer(tenantInfo, executionToken, tenantGroupId).ConfigureAwait(false);
                    executionToken.Report(countRatio(++stepNumber));

                    // 4. Create a user for the vKSC
                    await CreateUser(tenantInfo, executionToken).ConfigureAwait(false);
                    executionToken.Report(countRatio(++stepNumber));

                    // 5. Add entries to the DB
                    var tenant = tenantInfo.CreateTenantInfoToTenant(tenantGroupId);

                    // Unlike the KSC stages, this stage is reported once, before AddTenant,
                    // because the tenant id is already known before anything is written.
                    executionToken.ReportStage<CreateDbEntriesStageBlueprint, CreateDbEntriesStageRollbackInfo>(
                        new CreateDbEntriesStageRollbackInfo(tenant.TenantId));
                    
                    try
                    {
                        _tenantsDataProvider.AddTenant(tenant);
                    }
                    catch (TenantAlreadyExistsException ex)
                    {
                        // A duplicate tenant name becomes the multi-tenancy exception, which the
                        // outer catch maps to VIRMT_TenantWithSpecifiedNameAlreadyExists. By this
                        // point the group, vKSC and user stages have all been reported.
                        throw new MultiTenancyTenantAlreadyExistsException(ex.TenantName, ex);
                    }

                    executionToken.Report(countRatio(++stepNumber));

                    // tenantInfo.VKsc now holds the server id, uid and name set by CreateVServer,
                    // and its user holds the id set by CreateUser. The records written here
                    // therefore carry KSC's values.
                    var vksc = tenantInfo.VKsc.VKscInfoToVKsc();
                    _tenantsDataProvider.AddVKsc(tenant, vksc);
                    executionToken.Report(countRatio(++stepNumber));

                    var user = tenantInfo.VKsc.User.VKscUserInfoToVKscUser();
                    _tenantsDataProvider.AddVKscUser(tenant, user);
                    executionToken.Report(countRatio(++stepNumber));

                    executionToken.Report(countRatio(++stepNumber));

                    // Listeners hear about the tenant only after all three records are stored.
                    _implNotificationSink.OnTenantAdded(tenant.TenantToTenantInfo());
                    
                    var createdTenantTaskResult = tenant.TenantToCreateTenantTaskResult();
                    createdTenantTaskResult.VKsc = vksc.VKscToCreatedVksc();
                    createdTenantTaskResult.VKsc.User = user.VKscUserToCreatedVKscUser();
                    return createdTenantTaskResult;
                }
            }
            catch (MultiTenancyTenantGroupAlreadyExistsException e)
            {
                // Each catch maps one domain exception to a task error code.
                // KscServiceNotConfiguredException can come from any of the KSC calls, and other
                // exceptions pass through unchanged.
                throw new TaskFailedException(ErrorResponse.ErrorCode.VIRMT_TenantGroupAlreadyExists, e);
            }
            catch (MultiTenancyTenantAlreadyExistsException e)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.VIRMT_TenantWithSpecifiedNameAlreadyExists, e);
            }
            catch (MultiTenancyUserAlreadyExistsException e)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.VIRMT_UserWithSpecifiedNameAlreadyExists, e);
            }
            catch (MultiTenancyTenantUserPasswordPolicyException e)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.VIRMT_PasswordNotComplyPolicy, e);
            }
            catch (KscServiceNotConfiguredException e)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.KSC_ServiceNotConfigured, e);
            }
        }

        /// <summary>
        /// Returns the shared multi-tenancy group id; the caller must hold MultiTenancyGroupLock. A
        /// saved id is kept if KSC still finds it. If KSC reports it not found, a new group is
        /// created without first searching by name. With no saved id, an existing group with the
        /// fixed name under the root (null parent) is adopted and saved. If neither path returns,
        /// AddGroup runs and its id is stored for later tenants.
        /// </summary>
        private async Task<KscGroupId> GetOrCreateMultiTenancyGroup_NoLock(StagedTaskExecutionToken<CreateTenantInfo> executionToken)
        {
            var savedGroupId = _storage.MultitenancyGroupId;
            if (savedGroupId != null)
            {
                try
                {
                    await _kscManager.GetGroupInfoEx(savedGroupId).ConfigureAwait(false);
                    return savedGroupId;
                }
                catch (KscServiceNotFoundException e)
                {
                    _logger.Debug(e, $"{nameof(GetOrCreateMultiTenancyGroup_NoLock)}: The saved group does not exist");
                }
            }
            else
            {
                var groupId = await _kscManager.GetGroupId("Multitenancy KSV LA", null).ConfigureAwait(false);
                if (groupId != KscGroupId.NotFound)
                {
                    _storage.MultitenancyGroupId = groupId;
                    return groupId;
                }
            }

            // The first report carries no id, so the stage is already recorded if AddGroup fails.
            // The second report adds the id of the group just created.
            executionToken.ReportStage<CreateMultiTenancyGroupStageBlueprint, CreateMultiTenancyGroupStageRollbackInfo>(
                new CreateMultiTenancyGroupStageRollbackInfo());

            var newGroupId = await _kscManager.AddGroup("Multitenancy KSV LA", null).ConfigureAwait(false);
            executionToken.ReportStage<CreateMultiTenancyGroupStageBlueprint, CreateMultiTenancyGroupStageRollbackInfo>(
                new CreateMultiTenancyGroupStageRollbackInfo(newGroupId.AsInt()));
            _storage.MultitenancyGroupId = newGroupId;
            return newGroupId;
        }

        private async Task<KscGroupId> CreateTenantGroup(CreateTenantInfo tenantInfo, StagedTaskExecutionToken<CreateTenantInfo> executionToken, KscGroupId multiTenancyGroupId)
        {
            var tenantGroupId = await _kscManager.GetGroupId(tenantInfo.Name, multiTenancyGroupId).ConfigureAwait(false);
            if (tenantGroupId != KscGroupId.NotFound)
            {
                // Thrown before any stage is reported, so a group that already had this name is
                // never registered for removal.
                throw new MultiTenancyTenantGroupAlreadyExistsException(tenantInfo.Name, null);
            }

            // The first report holds the parent id and tenant name, which lets
            // CreateTenantGroupStageBlueprint find the group by name if AddGroup fails before
            // returning. The second report gives the new id directly.
            executionToken.ReportStage<CreateTenantGroupStageBlueprint, CreateTenantGroupStageRollbackInfo>(
                new CreateTenantGroupStageRollbackInfo(multiTenancyGroupId.AsInt(), tenantInfo.Name));
            tenantGroupId = await _kscManager.AddGroup(tenantInfo.Name, multiTenancyGroupId).ConfigureAwait(false);
            executionToken.ReportStage<CreateTenantGroupStageBlueprint, CreateTenantGroupStageRollbackInfo>(
                new CreateTenantGroupStageRollbackInfo(tenantGroupId.AsInt()));

            return tenantGroupId;
        }

        private async Task CreateVServer(CreateTenantInfo tenantInfo, StagedTaskExecutionToken<CreateTenantInfo> executionToken, KscGroupId tenantGroupId)
        {
            executionToken.ReportStage<CreateVKscStageBlueprint, CreateVKscStageRollbackInfo>(
                new CreateVKscStageRollbackInfo(tenantInfo.Name, tenantGroupId.AsInt()));
            var vksc = await _kscManager.AddVirtualServer(tenantInfo.Name, tenantGroupId).ConfigureAwait(false);
            // KSC's server Index becomes VKsc.Id and its Id becomes VKsc.Uid. CreateUser, the
            // stored records and the task result all depend on these values.
            tenantInfo.VKsc.Id = vksc.Index;
            tenantInfo.VKsc.Uid = vksc.Id;
            tenantInfo.VKsc.Name = vksc.Name;
            executionToken.ReportStage<CreateVKscStageBlueprint, CreateVKscStageRollbackInfo>(
                new CreateVKscStageRollbackInfo(vksc.Index));
        }

        /// <summary>
        /// Creates the vKSC user and makes it main administrator of that server. vkscInfo.Id must
        /// already have been set by CreateVServer, otherwise Value throws.
        /// </summary>
        private async Task CreateUser(CreateTenantInfo tenantInfo, StagedTaskExecutionToken<CreateTenantInfo> executionToken)
        {
            _logger.Info($"Creating user");

            var vkscInfo = tenantInfo.VKsc;
            var vKscId = VirtualServerId.FromInt(vkscInfo.Id.Value);
            var existingUsers = await _kscManager.GetUsers(UserId.AllUsers, vKscId).ConfigureAwait(false);
            // The name clash is checked before the stage is reported, so rollback never deletes a
            // user that existed before this task.
            if (existingUsers.Any(user => user.Name == vkscInfo.User.Name))
            {
                throw new MultiTenancyUserAlreadyExistsException(vkscInfo.User.Name, null);
            }

            executionToken.ReportStage<CreateVKscUserStageBlueprint, CreateVKscUserStageRollbackInfo>(
                new CreateVKscUserStageRollbackInfo(vKscId.AsInt(), vkscInfo.User.Name));
            UserId userId;
            try
            {
                // The user is created on the vKSC identified by its name. KSC's duplicate-user and
                // password-policy errors become domain exceptions, which InvokeAsyncCore maps to
                // error codes.
                userId = await _kscManager.CreateUser(new CreateUserInfo(vkscInfo.User.Name, vkscInfo.User.Password)
                {
                    Enabled = true
                }, vkscInfo.Name).ConfigureAwait(false);
            }
            catch (KscServiceUserAlreadyExistsException e)
            {
                throw new MultiTenancyUserAlreadyExistsException(vkscInfo.User.Name, e);
            }
            catch (KscServicePasswordPolicyException e)
            {
                throw new MultiTenancyTenantUserPasswordPolicyException(e);
            }
            executionToken.ReportStage<CreateVKscUserStageBlueprint, CreateVKscUserStageRollbackInfo>(
                new CreateVKscUserStageRollbackInfo(userId.AsInt()));
            // Stored on tenantInfo so that the ACL entry below and the later user record both use
            // KSC's id.
            vkscInfo.User.Id = userId.AsInt();

            // Access control
            var virtualServerAcl = await _kscManager.GetVServerAcl(vKscId);
            // The server's current ACL is read, one entry is appended and the whole ACL is written
            // back, so existing roles are kept. The new entry gives the user the main
            // administrator role and is marked inerasable and read-only.
            virtualServerAcl.Roles.Add(
                new AclRoles
                {
                    Account = new AclAccount
                    {
                        DisplayName = vkscInfo.User.Name,
                        KscInternalUserId = vkscInfo.User.Id
                    },
                    Inerasable = true,
                    ReadOnly = true,
                    Roles = new[]
                    {
                        AclRole.FromString(RoleConstants.MainAdministrator)
                    }
                }
            );
            await _kscManager.SetVServerAcl(vKscId, virtualServerAcl, true);
        }
    }
}
