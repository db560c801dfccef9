using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents information about <see cref="PublicKeyInfoDto"/>.
    /// </summary>
    public class PublicKeyInfoResultDto : ResultDtoBase<PublicKeyInfoDto>
    {
        /// <summary>
        /// Gets or sets public key result.
        /// </summary>
        [JsonPropertyName("public_key_info")]
        public override PublicKeyInfoDto Result { get; set; } = null!;
    }

    /// <summary> 
    /// Represents public key info.
    /// </summary>
    public class PublicKeyInfoDto
    {
        /// <summary>
        /// Gets or sets the public key entry unique ID.
        /// </summary>
        [JsonPropertyName("public_key_id")]
        public long? Id { get; set; }
    }
}
