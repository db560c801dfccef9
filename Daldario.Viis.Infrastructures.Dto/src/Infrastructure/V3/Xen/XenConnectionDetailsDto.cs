/*
 * Xen connection details, which hold only the primary server address.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Xen;

public class XenConnectionDetailsDto : InfrastructureConnectionDetailsBase
{
    [JsonPropertyName("primaryServerAddress")]
    public string PrimaryServerAddress { get; set; }
}
