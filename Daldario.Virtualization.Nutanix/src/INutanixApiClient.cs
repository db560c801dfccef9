/*
 * Contract for reading virtual machines, hosts and clusters through both the Nutanix v3 and v2.0
 * APIs, plus detecting whether the endpoint is Prism Element or Prism Central. Implementations are
 * disposable.
 */
using Daldario.Virtualization.Nutanix.Models;
using Daldario.Virtualization.Nutanix.Models.V2;
using VmInfoDtoV2 = Daldario.Viis.Hypervisors.Nutanix.Models.V20.VmInfoDtoV2;
using System;
using System.Threading.Tasks;

namespace Daldario.Virtualization.Nutanix
{
    public interface INutanixApiClient : IDisposable
    {
        Task<NutanixEnvironmentType> DetectEnvironment();

        Task<VmInfoDtoV3[]> GetVirtualMachinesV3Async();
        /// <summary>
        /// Passes the flag through as a query parameter on the v2.0 VM listing.
        /// </summary>
        Task<VmInfoDtoV2[]> GetVirtualMachinesV2Async(bool includeVmNicConfig);

        Task<HostInfoDtoV3[]> GetHostsV3Async();
        Task<HostInfoDtoV2[]> GetHostsV2Async();

        Task<ClusterInfoDtoV3[]> GetClustersV3Async();
        Task<ClusterInfoDtoV2[]> GetClustersV2Async();
    }
}
