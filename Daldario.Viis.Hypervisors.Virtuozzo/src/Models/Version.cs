using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about API version.
    /// </summary>
    public class VersionDto
    {
        /// <summary>
        /// Gets or sets the major version number (for example, <code>6.0</code>).
        /// </summary>
        [JsonPropertyName("release")]
        public string? Release { get; set; }

        /// <summary>
        /// Gets or sets the minor version number (for example, <code>6.0.0-255</code>).
        /// </summary>
        [JsonPropertyName("build")]
        public string? Build { get; set; }
    }

    /// <summary>
    /// Represents information about <see cref="VersionDto"/>.
    /// </summary>
    public class VersionResultDto : ResultDtoBase<VersionDto>
    {
        /// <summary>
        /// Gets or sets version number result.
        /// </summary>
        [JsonPropertyName("version")]
        public override VersionDto Result { get; set; } = null!;
    }
}
