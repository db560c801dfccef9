/*
 * Contract for reading nodes, clusters, virtual machines and the server version; disposing it
 * releases the client.
 */
using Daldario.Virtualization.Virtuozzo.Models;

using System;
using System.Threading.Tasks;

namespace Daldario.Virtualization.Virtuozzo;

public interface IVmsApiClient : IDisposable
{
    Task<NodeInfoDto[]> GetNodesAsync();

    Task<ClusterDto[]> GetClustersAsync();

    Task<VmInfoDto[]> GetVirtualMachinesAsync();

    Task<VersionDto> GetVersionAsync();
}
