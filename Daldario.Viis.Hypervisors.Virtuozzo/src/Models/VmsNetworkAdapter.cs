using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents a result of getting a virtual machine network adapter.
    /// </summary>
    public class VmsNetworkAdapterResultDto : PaginatedListResultDtoBase<VmsNetworkAdapterDto>
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        [JsonPropertyName("device_list")]
        public override PaginatorDto<VmsNetworkAdapterDto> Paginator { get; set; } = null!;
    }

    /// <summary>
    /// Represents a virtual machine network adapter info.
    /// </summary>
    public class VmsNetworkAdapterDto : DeviceInfoDto
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        [JsonPropertyName("device_id")]
        public int DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the MAC address of the virtual machine adapter.
        /// </summary>
        [JsonPropertyName("mac_address")]
        public string MacAddress { get; set; } = null!;

        /// <summary>
        /// Gets or sets the virtual network ID.
        /// </summary>
        [JsonPropertyName("virtual_network_id")]
        public int? VirtualNetworkId { get; set; }

        /// <summary>
        /// Gets or sets the IP addresses on the network interface.
        /// </summary>
        [JsonPropertyName("guest_ip_address")]
        public IList<string>? GuestIpAddress { get; set; }
    }
}
