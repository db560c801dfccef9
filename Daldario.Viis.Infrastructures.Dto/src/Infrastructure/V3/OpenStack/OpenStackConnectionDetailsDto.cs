/*
 * OpenStack connection details, made of per-region entries that list endpoints and errors.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack
{
    public class OpenStackConnectionDetailsDto : InfrastructureConnectionDetailsBase
    {
        [JsonPropertyName("regions")]
        public OpenStackRegionDto[] Regions { get; set; }
    }
}
