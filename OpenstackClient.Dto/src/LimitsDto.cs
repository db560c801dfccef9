/*
 * Reads limits, then absolute, then the RAM limit and the RAM in use. Both are nullable long, so a
 * missing member stays null rather than 0.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class LimitsDto
{
    [JsonPropertyName("limits")]
    public LimitsDetailsDto Limits { get; set; }
}

public class LimitsDetailsDto
{
    [JsonPropertyName("absolute")]
    public AbsoluteDto Absolute { get; set; }
}

public class AbsoluteDto
{
    [JsonPropertyName("maxTotalRAMSize")]
    public long? TotalMemoryMb { get; set; }

    [JsonPropertyName("totalRAMUsed")]
    public long? UsedMemoryMb { get; set; }
}
