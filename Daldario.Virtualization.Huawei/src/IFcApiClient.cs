/*
 * Covers the FusionCompute calls the facade needs: listing sites, the hosts of a site and the VMs
 * of a host, fetching single objects by typed URN, and reporting the API version.
 */
using Daldario.Virtualization.Huawei.Dto;
using Daldario.Virtualization.Huawei.Dto.Urn;

namespace Daldario.Virtualization.Huawei
{
    public interface IFcApiClient : IDisposable
    {
        Task<SiteInfoDto[]> GetSitesAsync();

        Task<VmInfoDto[]> GetVirtualMachinesAsync(SiteUrn siteUrn, HostUrn hostUrn);

        Task<VmInfoDto> GetVirtualMachineAsync(VmUrn vmUrn);

        Task<HostInfoDto[]> GetHostsAsync(SiteUrn siteUrn);

        Task<HostInfoDto> GetHostAsync(HostUrn hostUrn);

        string GetApiVersion();
    }
}
