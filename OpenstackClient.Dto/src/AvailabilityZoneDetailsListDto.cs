/*
 * Maps an availability zone listing whose array sits under "availabilityZoneInfo". Each entry
 * pairs a zone name with a nested state object that holds the available flag.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class AvailabilityZoneDetailsListDto
{
    [JsonPropertyName("availabilityZoneInfo")]
    public AvailabilityZoneDetailsDto[] AvailabilityZones { get; set; }
}

public class AvailabilityZoneDetailsDto
{
    [JsonPropertyName("zoneName")]
    public string ZoneName { get; set; }

    [JsonPropertyName("zoneState")]
    public AvailabilityZoneStateDto AvailabilityZoneState { get; set; }
}

public class AvailabilityZoneStateDto
{
    [JsonPropertyName("available")]
    public bool Available { get; set; }
}
