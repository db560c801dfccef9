/*
 * Contract for finding the tenant that owns a virtual machine, given the machine's BIOS ID.
 */
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;

namespace Daldario.Virtualization.MultiTenancy.Interfaces
{
    public interface IMultiTenancyCache
    {
        TenantInfo FindTenantByVmBiosId(string biosId);
    }
}
