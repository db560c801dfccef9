/*
 * Lists infrastructure ids as GUIDs, serialized under the JSON key "infrastructureIds".
 */
using System;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3
{
    public class InfrastructuresReconnectInfoDto
    {
        [JsonPropertyName("infrastructureIds")]
        public Guid[] InfrastructuresIds { get; set; }
    }
}
