/*
 * Wraps a list of infrastructure DTOs under the JSON key "infrastructures".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class InfrastructureListDto
    {
        [JsonPropertyName("infrastructures")]
        public List<InfrastructureDto> Items { get; set; }
    }
}
