/*
 * Envelope for the node list, whose paginator is read from the node_list property.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class NodeListResultDto : PaginatedListResultDtoBase<NodeInfoDto>
{
    [JsonPropertyName("node_list")]
    public override PaginatorDto<NodeInfoDto> Paginator { get; set; } = null!;
}
