using Daldario.Virtualization.MultiTenancy.Interfaces.Models;

namespace Daldario.Virtualization.MultiTenancy.Interfaces
{
    /// <summary>
    /// Notification sinks for MultiTenancy. It usually used by backup systems to be informed about new resource
    /// that appears for supervision during tenant addition/remove procedure.
    /// </summary>
    public interface IMultiTenancyImplNotificationSink
    {
        /// <summary>
        /// Each tenant call has a matching event on IMultiTenancyManager.
        /// </summary>
        void OnTenantAdded(Models.TenantInfo tenantInfo);
        void OnTenantRemoved(Models.TenantInfo tenantInfo);
        void OnTenantStatusChanged(Models.TenantInfo tenantInfo);
        /// <summary>
        /// Gives both the owning tenant and the VM, so a sink needs no extra lookup.
        /// </summary>
        void OnVirtualMachineAdded(Models.TenantInfo tenantInfo, VirtualMachineInfo virtualMachineInfo);
        void OnVirtualMachineRemoved(Models.TenantInfo tenantInfo, VirtualMachineInfo virtualMachineInfo);
    }
}
