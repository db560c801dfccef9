/*
 * Represents a Virtuozzo virtual network by its numeric ID, stored as a string, and its name. The
 * network is loaded from either a node or a cluster through a blocking VMS API call.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    public class VmsVirtualNetwork : IVirtualNetwork
    {
        public string Id { get; }

        public string Name { get; }

        public VmsVirtualNetwork(NetworkInfoDto networkInfoDto)
        {
            Id = networkInfoDto.VirtualNetworkId.ToString();
            Name = networkInfoDto.Name;
        }

        public static VmsVirtualNetwork GetNodeNetwork(VmsApiClient vmsClient, string nodeId, int networkId)
        {
            return new VmsVirtualNetwork(vmsClient.GetNodeNetworkAsync(nodeId, networkId).GetResult());
        }

        public static VmsVirtualNetwork GetClusterNetwork(VmsApiClient vmsClient, int clusterId, int networkId)
        {
            return new VmsVirtualNetwork(vmsClient.GetClusterNetworkAsync(clusterId, networkId).GetResult());
        }

        public bool Equals(IVirtualNetwork? other)
        {
            // Equality compares only Id, so two instances with the same ID but different names are
            // equal, and any other IVirtualNetwork type is never equal.
            return other is VmsVirtualNetwork vmsNetwork && Id == vmsNetwork.Id;
        }
    }
}
