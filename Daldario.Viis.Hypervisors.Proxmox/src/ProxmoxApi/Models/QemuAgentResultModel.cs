using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Proxmox qemu agent result model.
    /// </summary>
    public class QemuAgentResultModel<T>
    {
        /// <summary>
        ///     Execution result.
        /// </summary>
        [JsonPropertyName("result")]
        public T Result { get; set; }
    }
}
