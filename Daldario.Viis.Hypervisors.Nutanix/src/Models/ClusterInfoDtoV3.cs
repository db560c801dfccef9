/*
 * Deserialization shape for a v3 cluster entity whose status resources carry only the cluster's
 * external IP, read from network.external_ip.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models;

public class ClusterInfoDtoV3 : EntityDtoBaseV3<ClusterInfoDtoV3.StatusDto, ClusterInfoDtoV3.ResourcesDto>
{
    public class StatusDto : StatusDtoBaseV3<ResourcesDto>
    {
    }

    public class ResourcesDto
    {
        [JsonPropertyName("network")]
        public NetworkDto Network { get; set; }

        public class NetworkDto
        {
            [JsonPropertyName("external_ip")]
            public string ExternalIp { get; set; }
        }
    }
}
