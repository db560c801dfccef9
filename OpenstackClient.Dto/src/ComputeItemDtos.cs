/*
 * JSON shapes read from the OpenStack compute API, bound to its snake_case field names. Some
 * properties are renamed on the C# side, such as addr becoming Ip.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class AddressDto
{
    [JsonPropertyName("addr")]
    public string Ip { get; set; }

    [JsonPropertyName("version")]
    public int Version { get; set; }
}

public class MetadataDto
{
    [JsonPropertyName("svm_title")]
    public string SvmTitle { get; set; }

    [JsonPropertyName("node_id")]
    public string NodeId { get; set; }
}

public class FlavorDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("vcpus")]
    public int? VCpus { get; set; }

    /// <summary>
    /// Nullable, so a size missing from the reply reads as null, not 0.
    /// </summary>
    [JsonPropertyName("ram")]
    public long? RamInMegabytes { get; set; }

    [JsonPropertyName("disk")]
    public int? DiskInGigabytes { get; set; }
}

public class HypervisorDetailsDto
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Mapped from hypervisor_hostname, so Name is the host name that the hypervisor reports.
    /// </summary>
    [JsonPropertyName("hypervisor_hostname")]
    public string Name { get; set; }

    /// <summary>
    /// Raw JSON object, read into CpuInfoDto by the caller.
    /// </summary>
    [JsonPropertyName("cpu_info")]
    public JsonElement CpuInfo { get; set; }
}

public class ServerGroupDetailsDto
{
    [JsonPropertyName("id")]
    public string Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// The ids of the servers in the group, as strings.
    /// </summary>
    [JsonPropertyName("members")]
    public string[] Members { get; set; }
}
