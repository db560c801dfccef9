/*
 * Maps one virtual machine record as it appears in JSON, with its names, identifiers, tags and
 * compute ids, under the API's snake_case property names.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.NsxT.Dto;

public class VirtualMachineDto
{
    [JsonPropertyName("display_name")]
    public string DisplayName { get; set; }

    [JsonPropertyName("external_id")]
    public string ExternalId { get; set; }

    [JsonPropertyName("local_id_on_host")]
    public string LocalIdOnHost { get; set; }

    [JsonPropertyName("tags")]
    public TagDto[] Tags { get; set; }

    [JsonPropertyName("compute_ids")]
    public string[] ComputeIds { get; set; }
}
