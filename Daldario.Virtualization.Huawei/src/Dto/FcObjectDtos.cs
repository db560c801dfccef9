/*
 * JSON shapes of site, host and VM objects read from the Huawei API, each tied to its own URN type
 * through ObjectInfoBase, plus the reply that carries a version string.
 */
using System.Text.Json.Serialization;
using Daldario.Virtualization.Huawei.Dto.Urn;

namespace Daldario.Virtualization.Huawei.Dto
{
    public class SiteInfoDto : ObjectInfoBase<SiteUrn>
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// "normal" for a site in service.
        /// </summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }
    }

    public class HostInfoDto : ObjectInfoBase<HostUrn>
    {
        /// <summary>
        /// Declared non-null with a null! default. The reply is expected to supply it, but
        /// deserialization does not check that by itself.
        /// </summary>
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; } = null!;

        [JsonPropertyName("ip")]
        public string? Ip { get; set; }

        [JsonPropertyName("physicalCpuQuantity")]
        public int? PhysicalCpuQuantity { get; set; }

        [JsonPropertyName("cpuRealCores")]
        public int? CpuRealCores { get; set; }
    }

    public class VmInfoDto : ObjectInfoBase<VmUrn>
    {
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; } = null!;

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>
        /// A non-nullable bool, so a reply without this field reads as false and looks the same as
        /// a VM that is not a template.
        /// </summary>
        [JsonPropertyName("isTemplate")]
        public bool IsTemplate { get; set; }
    }

    public class VersionDto
    {
        [JsonPropertyName("version")]
        public string Version { get; set; } = null!;
    }
}
