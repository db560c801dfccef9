/*
 * Exposes tenant management to callers: changes to tenants (create, delete, activate, deactivate)
 * are started as tasks on the task manager under one shared access policy, while reads and
 * virtual-machine registration go straight to the tenants data provider. Every tenant and VM
 * operation first requires Initialize to have succeeded, and Initialize in turn requires the task
 * manager to be initialized already. The class is also its own notification sink: sink callbacks
 * are turned into the public events, and VM registration raises them directly once the provider
 * call succeeds. The multitenancy group id is kept as a string in a named sub-storage of the tree
 * storage, outside the initialization check.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using Common.ErrorHandling;
using Common.Exceptions;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Extensions;
using Daldario.Virtualization.MultiTenancy.Core.Tasks;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Exceptions;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using TreeStorage.Interfaces;
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;

namespace Daldario.Virtualization.MultiTenancy.Core;

public class MultiTenancyManager : IMultiTenancyManager, IInitializableService, IMultitenancyStorage,
    IMultiTenancyImplNotificationSink, ITaskBlueprintProvider
{
    /// <summary>
    /// Name of the sub-storage that the constructor gets or creates; every group-id read and write
    /// goes under its root.
    /// </summary>
    private const string StorageName = "VirtualizationMultitenancy";
    /// <summary>
    /// Key under the sub-storage root that holds the group id as an invariant-culture integer
    /// string.
    /// </summary>
    private const string GroupIdName = "MultitenancyGroupId";

    private readonly IComponentLogger _logger;
    private readonly ITaskManager _taskManager;
    private readonly ITenantsDataProvider _tenantsDataProvider;
    private readonly ITreeStorage _treeStorage;

    /// <summary>
    /// Set to this instance in the constructor, so VM registration calls go through the explicit
    /// sink implementations below and raise the public events.
    /// </summary>
    private readonly IMultiTenancyImplNotificationSink _implNotificationSink;

    public event Action<TenantInfo> TenantAdded;
    public event Action<TenantInfo> TenantRemoved;
    public event Action<TenantInfo> TenantStatusChanged;
    public event Action<TenantInfo, VirtualMachineInfo> VirtualMachineAdded;
    public event Action<TenantInfo, VirtualMachineInfo> VirtualMachineRemoved;

    public bool IsInitialized { get; private set; }

    public MultiTenancyManager(
        ITaskManager taskManager,
        ITenantsDataProvider tenantsDataProvider,
        IEncryptionService encryptionService,
        ITreeStorage treeStorage,
        IComponentLogger parentLogger)
    {
        Invariant.IsNotNull(taskManager, nameof(taskManager));
        Invariant.IsNotNull(tenantsDataProvider, nameof(tenantsDataProvider));
        Invariant.IsNotNull(encryptionService, nameof(encryptionService));
        Invariant.IsNotNull(treeStorage, nameof(treeStorage));
        Invariant.IsNotNull(parentLogger, nameof(parentLogger));

        _taskManager = taskManager;
        _tenantsDataProvider = tenantsDataProvider;
        _logger = parentLogger.CreateChildLogger(GetType());
        // Narrowing to the named sub-storage here means the group-id property never reads or
        // writes the caller's root.
        _treeStorage = treeStorage.GetOrCreateSubStorage(StorageName);

        _implNotificationSink = this;
    }

    /// <summary>
    /// A second call returns without checking again. If the task manager is not initialized, the
    /// error is logged and ServiceNotStartedYetException is thrown with IsInitialized still false,
    /// so the call can be retried later.
    /// </summary>
    public void Initialize()
    {
        if (IsInitialized)
        {
            return;
        }

        if (!_taskManager.IsInitialized)
        {
            _logger.Error($"Cannot start {GetType()} service: {nameof(ITaskManager)} is not started yet");
            throw new ServiceNotStartedYetException(nameof(ITaskManager));
        }

        IsInitialized = true;
    }

    /// <summary>
    /// Describes the four task types that this class starts, each with its blueprint, parameter
    /// type, result type and rollback-info type. Both create variants take CreateTenantInfo and
    /// return CreateTenantTaskResult and differ only in blueprint.
    /// </summary>
    public TaskBlueprintRegistration[] GetBlueprints()
    {
        return new[]
        {
            new TaskBlueprintRegistration(
                "CreateTenant", "Creates new tenant of Complete type", typeof(CreateTenantBlueprint),
                typeof(CreateTenantInfo), typeof(CreateTenantTaskResult),
                typeof(StagedTaskRollbackInfo)),
            new TaskBlueprintRegistration(
                "CreateSimpleTenant", "Creates new tenant of Simple type", typeof(CreateSimpleTenantBlueprint),
                typeof(CreateTenantInfo), typeof(CreateTenantTaskResult),
                typeof(StagedTaskRollbackInfo)),
            new TaskBlueprintRegistration(
                "DeleteTenant", "Deletes an existing tenant", typeof(DeleteTenantTaskBlueprint),
                typeof(DeleteTenantTaskBlueprint.TaskParameters), typeof(DeleteTenantTaskResult),
                typeof(StagedTaskRollbackInfo)),
            new TaskBlueprintRegistration(
                "ChangeTenantActivation", "Activates or deactivates tenant", typeof(ActivateTenantBlueprint),
                typeof(ActivateTenantBlueprint.ActivateTenantParameters), typeof(bool),
                typeof(StagedTaskRollbackInfo))
        };
    }

    public Ksc.Management.Model.KscGroups.KscGroupId MultitenancyGroupId
    {
        get
        {
            // Returns null when the key is absent or its value does not parse as an integer: a
            // stored "17" gives KscGroupId.FromInt(17), while "abc" gives null.
            if (!_treeStorage.Root.Values.TryGetValue(GroupIdName, out var idStr) || !int.TryParse(idStr,
                    NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out var idInt))
            {
                return null;
            }

            return KscGroupId.FromInt(idInt);
        }
        set
        {
            // The write runs in one update transaction that is committed explicitly. Assigning
            // null removes the key rather than storing an empty value, so the getter then returns
            // null.
            using var tran = _treeStorage.BeginUpdate();
            if (value == null)
            {
                tran.Root.Values.Remove(GroupIdName);
            }
            else
            {
                tran.Root.Values[GroupIdName] = value.AsInt().ToString();
            }

            tran.Commit();
        }
    }

    /// <summary>
    /// Shared by all four task starts: it allows the "Admin" and "Multitenancy" entries and passes
    /// an empty second list.
    /// </summary>
    private static readonly TaskAccessPolicy TenantAdminAllowedAccessPolicy = TaskAccessPolicy.CreateAllowSpecified(
        new[] { "Admin", "Multitenancy" }, Array.Empty<string>());

    /// <summary>
    /// Returns as soon as the task has started. The status change and its event happen inside
    /// ActivateTenantBlueprint, which also succeeds without changing anything when the tenant is
    /// already active.
    /// </summary>
    public TaskInfo ActivateTenant(string tenantId)
    {
        ThrowIfNotInitialized();
        var parameters = new ActivateTenantBlueprint.ActivateTenantParameters { TenantId = tenantId, Activate = true };
        return _taskManager.StartTask<ActivateTenantBlueprint>(TenantAdminAllowedAccessPolicy, parameters);
    }

    public TaskInfo CreateNewTenant(CreateTenantInfo tenant)
    {
        ThrowIfNotInitialized();

        // The tenant type selects the blueprint: Complete and Simple start different blueprints
        // with the same parameter and result types, and any other value throws before a task is
        // started.
        return tenant.Type switch
        {
            TenantType.Complete => _taskManager
                .StartTask<CreateTenantBlueprint, CreateTenantInfo, CreateTenantTaskResult>(
                    TenantAdminAllowedAccessPolicy, tenant),
            TenantType.Simple => _taskManager
                .StartTask<CreateSimpleTenantBlueprint, CreateTenantInfo, CreateTenantTaskResult>(
                    TenantAdminAllowedAccessPolicy, tenant),
            _ => throw new ArgumentOutOfRangeException(nameof(tenant.Type))
        };
    }

    public TaskInfo DeactivateTenant(string tenantId)
    {
        ThrowIfNotInitialized();
        var parameters = new ActivateTenantBlueprint.ActivateTenantParameters
            { TenantId = tenantId, Activate = false };
        return _taskManager.StartTask<ActivateTenantBlueprint>(TenantAdminAllowedAccessPolicy, parameters);
    }

    /// <summary>
    /// removeTenantArtifacts is passed unchanged into the task parameters, and the tenant's
    /// existence is not checked before the task starts.
    /// </summary>
    public TaskInfo DeleteTenant(string tenantId, bool removeTenantArtifacts = false)
    {
        ThrowIfNotInitialized();
        return _taskManager
            .StartTask<DeleteTenantTaskBlueprint, DeleteTenantTaskBlueprint.TaskParameters,
                DeleteTenantTaskResult>(TenantAdminAllowedAccessPolicy,
                new DeleteTenantTaskBlueprint.TaskParameters(tenantId, removeTenantArtifacts));
    }

    /// <summary>
    /// Throws MultiTenancyTenantNotFoundException when the provider returns null; otherwise the
    /// converted info gets its VKsc filled by GetTenantVkscInfo.
    /// </summary>
    public TenantInfo GetTenant(string tenantId)
    {
        ThrowIfNotInitialized();
        var tenant = _tenantsDataProvider.GetTenantByUid(tenantId);
        if (tenant is null)
        {
            throw new MultiTenancyTenantNotFoundException(tenantId);
        }

        var result = tenant.TenantToTenantInfo();
        result.VKsc = GetTenantVkscInfo(result);
        return result;
    }

    public TenantInfo[] GetTenantList()
    {
        ThrowIfNotInitialized();
        // GetTenantVkscInfo runs once per tenant, so each tenant in the list costs one or two
        // further provider lookups.
        var resultTenants = _tenantsDataProvider.GetTenants().TenantsToTenantsInfo();
        foreach (var resultTenant in resultTenants)
        {
            resultTenant.VKsc = GetTenantVkscInfo(resultTenant);
        }

        return resultTenants;
    }

    public VirtualMachineInfo[] GetTenantVirtualMachines(string tenantId)
    {
        ThrowIfNotInitialized();
        // The explicit existence check makes an unknown tenant throw instead of returning an empty
        // array.
        if (_tenantsDataProvider.GetTenantByUid(tenantId) is null)
        {
            throw new MultiTenancyTenantNotFoundException(tenantId);
        }

        return _tenantsDataProvider.GetVirtualMachines(tenantId).VmsToVmsInfo();
    }

    public void RegisterVirtualMachineToTenant(string tenantId, VirtualMachineInfo vmInfo)
    {
        ThrowIfNotInitialized();

        var tenant = _tenantsDataProvider.GetTenantByUid(tenantId);
        if (tenant is null)
        {
            throw new MultiTenancyTenantNotFoundException(tenantId);
        }

        // A new GUID becomes the VM id and CreatedTime is set in UTC; only BiosId, Name and
        // UserData are copied from vmInfo.
        var vm = new VirtualMachine
        {
            BiosId = vmInfo.BiosId,
            VmId = Guid.NewGuid().ToString(),
            Name = vmInfo.Name,
            UserData = vmInfo.UserData,
            CreatedTime = DateTime.UtcNow
        };
        // A duplicate VM is reported as MultiTenancyVmAlreadyExistsException carrying its BIOS id.
        // Any other failure is logged and rethrown with its original stack trace.
        try
        {
            _tenantsDataProvider.AddTenantVirtualMachine(tenant, vm);
        }
        catch (VmAlreadyExistsException exception)
        {
            throw new MultiTenancyVmAlreadyExistsException(exception.BiosId, exception);
        }
        catch (Exception exception)
        {
            _logger.Error(exception.ToString());
            throw;
        }

        // The event is raised only after the insert succeeds, with info rebuilt from the stored
        // tenant and the new VM.
        _implNotificationSink.OnVirtualMachineAdded(tenant.TenantToTenantInfo(), vm.VmToVmInfo());
    }

    public void UnregisterVirtualMachineFromTenantByBiosId(string tenantId, string biosId)
    {
        ThrowIfNotInitialized();

        var tenant = _tenantsDataProvider.GetTenantByUid(tenantId);
        if (tenant is null)
        {
            throw new MultiTenancyTenantNotFoundException(tenantId);
        }

        // BIOS ids are matched with an ordinal, case-insensitive comparison, and only the first
        // match is deleted when several VMs of the tenant share a BIOS id.
        var vm = _tenantsDataProvider.GetVirtualMachines(tenantId)
            .FirstOrDefault(x => string.Equals(x.BiosId, biosId, StringComparison.OrdinalIgnoreCase));
        if (vm is null)
        {
            throw new MultiTenancyVmNotFoundException();
        }

        // A VmNotFoundException during the delete is reported as the same exception type as a
        // failed lookup, keeping the provider's message.
        try
        {
            _tenantsDataProvider.DeleteVirtualMachine(vm.Id);
        }
        catch (VmNotFoundException e)
        {
            throw new MultiTenancyVmNotFoundException(e.Message, e);
        }

        _implNotificationSink.OnVirtualMachineRemoved(tenant.TenantToTenantInfo(), vm.VmToVmInfo());
    }

    public void UnregisterVirtualMachineFromTenantByVmId(string tenantId, string vmId)
    {
        ThrowIfNotInitialized();

        var tenant = _tenantsDataProvider.GetTenantByUid(tenantId);
        if (tenant is null)
        {
            throw new MultiTenancyTenantNotFoundException(tenantId);
        }

        // The lookup uses both tenant id and VM id, so a VM that belongs to another tenant counts
        // as not found here.
        var vm = _tenantsDataProvider.GetVirtualMachine(tenantId, vmId);
        if (vm is null)
        {
            throw new MultiTenancyVmNotFoundException();
        }

        try
        {
            _tenantsDataProvider.DeleteVirtualMachine(vm.Id);
        }
        catch (VmNotFoundException e)
        {
            throw new MultiTenancyVmNotFoundException(e.Message, e);
        }

        _implNotificationSink.OnVirtualMachineRemoved(tenant.TenantToTenantInfo(), vm.VmToVmInfo());
    }

    /// <summary>
    /// Only clears the flag; tenant and VM operations then throw ServiceNotStartedYetException
    /// until Initialize runs again.
    /// </summary>
    public void Stop()
    {
        if (!IsInitialized)
        {
            return;
        }

        IsInitialized = false;
    }

    /// <summary>
    /// The VKsc user is loaded only for tenants that are not Simple and that have VKsc info; Simple
    /// tenants get their VKsc info without a user.
    /// </summary>
    private VKscInfo GetTenantVkscInfo(TenantInfo tenant)
    {
        var vKscInfo = _tenantsDataProvider.GetVKsc(tenant.Id).VKscToVKscInfo();
        if (tenant.Type != TenantType.Simple && vKscInfo is not null)
        {
            vKscInfo.User = _tenantsDataProvider.GetVKscUser(tenant.Id).VKscUserToVKscUserInfo();
        }

        return vKscInfo;
    }

    private void ThrowIfNotInitialized()
    {
        if (!IsInitialized)
        {
            throw new ServiceNotStartedYetException(GetType().Name);
        }
    }

    /// <summary>
    /// These members are explicit interface implementations, so they do not appear on the class's
    /// public surface. The null-conditional invoke makes raising an event with no subscribers a
    /// no-op.
    /// </summary>
    void IMultiTenancyImplNotificationSink.OnTenantAdded(TenantInfo tenantInfo)
    {
        TenantAdded?.Invoke(tenantInfo);
    }

    void IMultiTenancyImplNotificationSink.OnTenantRemoved(TenantInfo tenantInfo)
    {
        TenantRemoved?.Invoke(tenantInfo);
    }

    void IMultiTenancyImplNotificationSink.OnTenantStatusChanged(TenantInfo tenantInfo)
    {
        TenantStatusChanged?.Invoke(tenantInfo);
    }

    void IMultiTenancyImplNotificationSink.OnVirtualMachineAdded(TenantInfo tenantInfo,
        VirtualMachineInfo virtualMachineInfo)
    {
        VirtualMachineAdded?.Invoke(tenantInfo, virtualMachineInfo);
    }

    void IMultiTenancyImplNotificationSink.OnVirtualMachineRemoved(TenantInfo tenantInfo,
        VirtualMachineInfo virtualMachineInfo)
    {
        VirtualMachineRemoved?.Invoke(tenantInfo, virtualMachineInfo);
    }
}
