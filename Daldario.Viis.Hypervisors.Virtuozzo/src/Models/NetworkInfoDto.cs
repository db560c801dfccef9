using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// A virtual network of a node or a cluster.
    /// </summary>
    public class NetworkInfoDto
    {
        [JsonPropertyName("virtual_network_id")]
        public int VirtualNetworkId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;
    }
}
