using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Result of a node query.
    /// </summary>
    public class NodeModel
    {
        /// <summary>
        ///     Node name.
        /// </summary>
        [JsonPropertyName("node")]
        public string NodeName { get; set; }
    }
}
