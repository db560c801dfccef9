using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Proxmox virtual machine status.
    /// </summary>
    public class VirtualMachineStatusModel
    {
        /// <summary>
        ///     VM name.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        ///     VM status.
        /// </summary>
        [JsonPropertyName("status")]
        public string Status { get; set; }

        /// <summary>
        ///     VM qemu status.
        /// </summary>
        [JsonPropertyName("qmpstatus")]
        public string QemuStatus { get; set; }

        /// <summary>
        ///     VM id.
        /// </summary>
        [JsonPropertyName("vmid")]
        public long Id { get; set; }
    }
}
