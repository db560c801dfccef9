using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Image
{
    /// <summary>
    /// Зарегистрированный образ ВМ безопасности.
    /// </summary>
    public class SvmImageDto
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("manifest")]
        public SvmImageManifestDto ManifestInfo { get; set; }

        [JsonPropertyName("hypervisors")]
        public SvmImageRegisterForHypervisorDto[] RegisteredForHypervisors { get; set; }
    }

    /// <summary>
    /// Сведения из манифеста образа.
    /// </summary>
    public class SvmImageManifestDto
    {
        /// <summary>
        /// Размер образа в байтах.
        /// </summary>
        [JsonPropertyName("size")]
        public long Size { get; set; }

        [JsonPropertyName("svmVersion")]
        public string SvmVersion { get; set; }

        /// <summary>
        /// Сведения о поставщике по языкам.
        /// </summary>
        [JsonPropertyName("vendorInfo")]
        public Dictionary<string, SvmImageVendorDto> LanguageToVendorInfo { get; set; }
    }

    /// <summary>
    /// Сведения о поставщике образа на одном языке.
    /// </summary>
    public class SvmImageVendorDto
    {
        [JsonPropertyName("productName")]
        public string ProductName { get; set; }

        [JsonPropertyName("vendorName")]
        public string VendorName { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("publisher")]
        public string Publisher { get; set; }
    }
}
