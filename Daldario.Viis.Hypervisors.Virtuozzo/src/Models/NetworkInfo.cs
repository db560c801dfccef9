using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about <see cref="NetworkInfoDto"/>.
    /// </summary>
    public class VmsNetworkInfoResultDto : ResultDtoBase<NetworkInfoDto>
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        [JsonPropertyName("v_network_info")]
        public override NetworkInfoDto Result { get; set; } = null!;
    }

    /// <summary>
    /// Represents obsolete request to list <see cref="NetworkInfoDto"/> elements.
    /// </summary>
    public class VmsNetworkInfoListResultDto : PaginatedListResultDtoBase<NetworkInfoDto>
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        [JsonPropertyName("network_list")]
        public override PaginatorDto<NetworkInfoDto> Paginator { get; set; } = null!;
    }

    /// <summary>
    /// Represents request to list <see cref="NetworkInfoDto"/> elements.
    /// </summary>
    public class VmsVNetworkInfoListResultDto : PaginatedListResultDtoBase<NetworkInfoDto>
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        [JsonPropertyName("v_network_list")]
        public override PaginatorDto<NetworkInfoDto> Paginator { get; set; } = null!;
    }
}
