/*
 * Envelope for the VM list, whose paginator is read from vm_list.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class VmListResultDto : PaginatedListResultDtoBase<VmInfoDto>
{
    [JsonPropertyName("vm_list")]
    public override PaginatorDto<VmInfoDto> Paginator { get; set; } = null!;
}
