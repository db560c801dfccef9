using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents a list of <see cref="VmInfoDto" />.
    /// </summary>
    public class VmListResultDto : PaginatedListResultDtoBase<VmInfoDto>
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        [JsonPropertyName("vm_list")]
        public override PaginatorDto<VmInfoDto> Paginator { get; set; } = null!;
    }

    /// <summary>
    /// Represents information about <see cref="VmInfoDto"/>.
    /// </summary>
    public class VmInfoResultDto : ResultDtoBase<VmInfoDto>
    {
        /// <summary>
        /// Gets or sets virtual machine result.
        /// </summary>
        [JsonPropertyName("vm_info")]
        public override VmInfoDto Result { get; set; } = null!;
    }
}
