using Common;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using System;
using System.Linq;

namespace Daldario.Virtualization.MultiTenancy.Interfaces
{
    /// <summary>
    /// The contract for tenant and VM lifecycle. It inherits IInitializableService, so an
    /// implementation may depend on being initialized before use. Create, delete, activate and
    /// deactivate return a TaskInfo rather than completing inline; the work they start may still be
    /// running when the call returns, so callers should follow the task instead of assuming the
    /// change is done. Registering and unregistering VMs are synchronous void calls that report
    /// failure by throwing. The documented exceptions are ArgumentException,
    /// TenantNotFoundException, VmAlreadyExistsException when a BIOS ID is a duplicate, and
    /// VmNotFoundException when the VM does not belong to the tenant. The events use the same
    /// TenantInfo and VirtualMachineInfo shapes as IMultiTenancyImplNotificationSink. A VM can be
    /// removed either by BIOS ID or by VM id; both methods require the tenant id, so the VM must
    /// belong to that tenant. DeleteTenant keeps tenant artifacts unless removeTenantArtifacts is
    /// true.
    /// </summary>
    public interface IMultiTenancyManager: IInitializableService
    {
        /// <summary>
        /// This event occurs when a new tenant is added to database.
        /// </summary>
        event Action<TenantInfo> TenantAdded;

        /// <summary>
        /// This event occurs when a tenant is removed from database.
        /// </summary>
        event Action<TenantInfo> TenantRemoved;

        /// <summary>
        /// This event occurs when a tenant changes status status to active/inactive.
        /// </summary>
        event Action<TenantInfo> TenantStatusChanged;

        /// <summary>
        /// This event occurs when a new virtual machine is registered for a tenant.
        /// </summary>
        event Action<TenantInfo, VirtualMachineInfo> VirtualMachineAdded;

        /// <summary>
        /// This event occurs when a virtual machine is unregistered for a tenant.
        /// </summary>
        event Action<TenantInfo, VirtualMachineInfo> VirtualMachineRemoved;

        /// <summary>
        /// Create a new Tenant with all related services.
        /// </summary>
        /// <param name="tenant"></param>
        /// <returns></returns>
        TaskInfo CreateNewTenant(CreateTenantInfo tenant);

        /// <summary>
        /// Returns existing tenants list.
        /// </summary>
        /// <returns></returns>
        TenantInfo[] GetTenantList();

        /// <summary>
        /// Returns info about a tenant by its id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        TenantInfo GetTenant(string tenantId);

        /// <summary>
        /// Delete tenant by id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        TaskInfo DeleteTenant(string tenantId, bool removeTenantArtifacts = false);

        /// <summary>
        /// Deactivate tenant by id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        TaskInfo DeactivateTenant(string tenantId);

        /// <summary>
        /// Activate tenant by id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        TaskInfo ActivateTenant(string tenantId);

        /// <summary>
        /// Get vm infos belongs to a tenant.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        VirtualMachineInfo[] GetTenantVirtualMachines(string tenantId);

        /// <summary>
        /// Register a virtual machine for the tenant.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        /// <exception cref="VmAlreadyExistsException">Throws if a virtual machine with such bios id already registered for a tenant.</exception>
        void RegisterVirtualMachineToTenant(string tenantId, VirtualMachineInfo vmInfo);

        /// <summary>
        /// Unregister a virtual machine with a tenant by bios id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        /// <exception cref="VmNotFoundException">Throws if a virtual machine with such id is not belongs to a tenant.</exception>
        void UnregisterVirtualMachineFromTenantByBiosId(string tenantId, string biosId);

        /// <summary>
        /// Unregister a virtual machine from the tenant by vm id.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="TenantNotFoundException">Throws if a tenant is not found.</exception>
        /// <exception cref="VmNotFoundException">Throws if a virtual machine with such id is not belongs to a tenant.</exception>
        void UnregisterVirtualMachineFromTenantByVmId(string tenantId, string vmId);
    }
}
