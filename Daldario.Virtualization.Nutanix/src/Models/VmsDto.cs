/*
 * Models a v3 VM entity. Its status carries the VM name and resources holding a host_reference,
 * whose uuid links the VM to a host entity.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Nutanix.Models
{
    public class VmInfoDtoV3 : EntityDtoBaseV3<VmStatusDtoV3>
    {
    }

    public class VmStatusDtoV3
    {
        [JsonPropertyName("resources")]
        public ResourcesDto Resources { get; set; } = null!;

        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        public class ResourcesDto
        {
            [JsonPropertyName("host_reference")]
            public EntityReferenceDtoV3 HostReference { get; set; } = null!;
        }
    }
}
