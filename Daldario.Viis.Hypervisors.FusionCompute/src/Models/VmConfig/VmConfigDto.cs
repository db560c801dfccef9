/*
 * Nested VM configuration as exchanged with the API: CPU, disks, graphics card, memory, NICs and
 * VM properties, each a nullable sub-object, so absent sections deserialise as null.
 */
using System.Text.Json.Serialization;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.VmConfig
{
    public class CpuConfigDto
    {
        [JsonPropertyName("coresPerSocket")]
        public int? CoresPerSocket { get; set; }

        [JsonPropertyName("quantity")]
        public int? Quantity { get; set; }
    }

    public class DiskConfigDto
    {
        [JsonPropertyName("datastoreUrn")]
        public DatastoreUrn? DatastoreUrn { get; set; }

        /// <summary>
        /// Non-nullable, so a missing isThin field deserialises as false.
        /// </summary>
        [JsonPropertyName("isThin")]
        public bool IsThin { get; set; }

        [JsonPropertyName("pciType")]
        public string? PciType { get; set; }

        [JsonPropertyName("sequenceNum")]
        public int? SequenceNum { get; set; }

        [JsonPropertyName("type")]
        public string? Type { get; set; }

        /// <summary>
        /// Disk size in gigabytes; null when the field is absent.
        /// </summary>
        [JsonPropertyName("quantityGB")]
        public int? QuantityGb { get; set; }
    }

    public class MemoryConfigDto
    {
        /// <summary>
        /// Memory size in megabytes; null when the field is absent.
        /// </summary>
        [JsonPropertyName("quantityMB")]
        public int? QuantityMb { get; set; }
    }

    public class VmConfigDto
    {
        [JsonPropertyName("cpu")]
        public CpuConfigDto? Cpu { get; set; }

        [JsonPropertyName("disks")]
        public DiskConfigDto[]? Disks { get; set; }

        [JsonPropertyName("graphicsCard")]
        public GraphicsCardConfigDto? GraphicsCard { get; set; }

        [JsonPropertyName("memory")]
        public MemoryConfigDto? Memory { get; set; }

        /// <summary>
        /// FcVirtualMachine reads these NICs for its IP list and its network adapters.
        /// </summary>
        [JsonPropertyName("nics")]
        public NicInfoDto[]? Nics { get; set; }

        [JsonPropertyName("properties")]
        public VmPropertiesDto? Properties { get; set; }
    }

    public class GraphicsCardConfigDto
    {
        [JsonPropertyName("size")]
        public int? Size { get; set; }

        [JsonPropertyName("type")]
        public string? Type { get; set; }
    }
}
