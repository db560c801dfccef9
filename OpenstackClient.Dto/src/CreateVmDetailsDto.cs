/*
 * Describes the "server" object of a create request: the name, zone, flavor, user data, metadata,
 * the ports to attach and the block device mappings.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class CreateVmDetailsDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("availability_zone")]
    public string AvailabilityZone { get; set; }

    [JsonPropertyName("flavorRef")]
    public string FlavorRef { get; set; }

    [JsonPropertyName("user_data")]
    public string UserData { get; set; }

    [JsonPropertyName("metadata")]
    public MetadataDto Metadata { get; set; }

    /// <summary>
    /// Each network entry names an existing port by its ID under the "port" key, not a network.
    /// </summary>
    [JsonPropertyName("networks")]
    public VmNetworkDto[] Networks { get; set; }

    [JsonPropertyName("block_device_mapping_v2")]
    public BlockDeviceMappingDto[] BlockDeviceMappings { get; set; }
}

public class VmSecurityGroupDetailsDto
{
    [JsonPropertyName("name")]
    public string Name { get; set; }
}

public class VmNetworkDto
{
    [JsonPropertyName("port")]
    public string PortId { get; set; }
}

public class BlockDeviceMappingDto
{
    /// <summary>
    /// Nullable, so a mapping can leave boot_index and volume_size null instead of taking the value
    /// 0 that a plain int would default to.
    /// </summary>
    [JsonPropertyName("boot_index")]
    public int? BootIndex { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("source_type")]
    public string SourceType { get; set; }

    [JsonPropertyName("volume_size")]
    public int? VolumeSize { get; set; }

    [JsonPropertyName("volume_type")]
    public string VolumeType { get; set; }

    [JsonPropertyName("destination_type")]
    public string DestinationType { get; set; }

    /// <summary>
    /// A plain bool, so it is written as false whenever it is not set.
    /// </summary>
    [JsonPropertyName("delete_on_termination")]
    public bool DeleteOnTermination { get; set; }
}
