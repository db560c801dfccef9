using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// One entry of a machine's boot chain: a device by its type and index.
    /// </summary>
    public class BootDeviceDto
    {
        [JsonPropertyName("index")]
        public int Index { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; } = null!;
    }
}
