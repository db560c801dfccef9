using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about device.
    /// </summary>
    public class DeviceInfoResultDto : ResponseDto
    {
        /// <summary>
        /// Gets or sets device info.
        /// </summary>
        [JsonPropertyName("device_info")]
        public DeviceInfoDto Result { get; set; } = null!;
    }

    /// <summary>
    /// Represents post-request device.
    /// </summary>
    public class DeviceInfoDto
    {
        /// <summary>
        /// Gets or sets the device index.
        /// </summary>
        [JsonPropertyName("device_index")]
        public int DeviceIndex { get; set; }
    }
}
