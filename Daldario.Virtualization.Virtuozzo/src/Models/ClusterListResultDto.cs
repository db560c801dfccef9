/*
 * Envelope for the cluster list, whose paginator is read from the cluster_list property.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class ClusterListResultDto : PaginatedListResultDtoBase<ClusterDto>
{
    [JsonPropertyName("cluster_list")]
    public override PaginatorDto<ClusterDto> Paginator { get; set; } = null!;
}
