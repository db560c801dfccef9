using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory.OpenStack
{
    /// <summary>
    /// Сетевой адаптер на стороне OpenStack.
    /// </summary>
    public class OpenStackVmNetworkAdapterDto : VmNetworkAdapterDto
    {
        /// <summary>
        /// Группы безопасности.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("securityGroups")]
        public SecurityGroupDto[] SecurityGroups { get; set; }
    }
}
