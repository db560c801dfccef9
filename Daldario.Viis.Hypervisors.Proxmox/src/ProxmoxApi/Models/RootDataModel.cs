using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;

namespace Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Models
{
    /// <summary>
    ///     Root data model for api request processing. For more details see https://pve.proxmox.com/wiki/Proxmox_VE_API.
    /// </summary>
    public class RootDataModel<T>
    {
        /// <summary>
        ///     Actual data to interact with.
        /// </summary>
        [JsonPropertyName("data")]
        public T Data { get; set; }
    }
}
