/*
 * Server listing and single-server wrappers that share VmDetailsDto. That type holds a server's
 * ID, owning tenant, host, zone, group IDs, status, addresses and metadata.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class VmsDetailsListDto
{
    [JsonPropertyName("servers")]
    public VmDetailsDto[] Vms { get; set; }

    [JsonPropertyName("servers_links")]
    public ServiceLinkDto[] Links { get; set; }
}

public class VmDto
{
    [JsonPropertyName("server")]
    public VmDetailsDto VmDetails { get; set; }
}

public class VmDetailsDto
{
    [JsonPropertyName("id")]
    public string Uuid { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("tenant_id")]
    public string TenantId { get; set; }

    /// <summary>
    /// The extension names that contain colons bind as written, since JsonPropertyName takes the
    /// key verbatim.
    /// </summary>
    [JsonPropertyName("OS-EXT-SRV-ATTR:hypervisor_hostname")]
    public string HypervisorHostname { get; set; }

    [JsonPropertyName("OS-EXT-AZ:availability_zone")]
    public string AvailabilityZone { get; set; }

    [JsonPropertyName("server_groups")]
    public string[] ServerGroupIds { get; set; }

    [JsonPropertyName("status")]
    public string Status { get; set; }

    /// <summary>
    /// Addresses are keyed by the JSON object's member names, and each key maps to a list of
    /// address entries.
    /// </summary>
    [JsonPropertyName("addresses")]
    public Dictionary<string, List<AddressDto>> Addresses { get; set; }

    [JsonPropertyName("metadata")]
    public MetadataDto Metadata { get; set; }
}
