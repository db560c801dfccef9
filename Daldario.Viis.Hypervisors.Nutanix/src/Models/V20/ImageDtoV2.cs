/*
 * Image record from the v2.0 API holding its name, uuid and vm_disk_id.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Nutanix.Models.V20;

public class ImageDtoV2
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("vm_disk_id")]
    public string VmDiskId { get; set; }
}
