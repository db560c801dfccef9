using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Result of a network query.
    /// </summary>
    public class NetworkModel
    {
        /// <summary>
        ///     Shows if the virtual network is active.
        /// </summary>
        [JsonPropertyName("active")]
        public int? Active { get; set; }

        /// <summary>
        ///     Network name.
        /// </summary>
        [JsonPropertyName("iface")]
        public string Name { get; set; }

        /// <summary>
        ///     Network type. I.e. "bridge".
        /// </summary>
        [JsonPropertyName("type")]
        public string NetworkType { get; set; }
    }
}
