/*
 * Interface attachments of a server, either as a list under "interfaceAttachments" or as one under
 * "interfaceAttachment". Both forms share one detail type.
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class PortInterfaceDetailsListDto
{
    [JsonPropertyName("interfaceAttachments")]
    public PortInterfaceDetailsDto[] PortInterfaces { get; set; }
}

public class PortInterfaceDto
{
    [JsonPropertyName("interfaceAttachment")]
    public PortInterfaceDetailsDto PortInterfaceDetails { get; set; }
}

public class PortInterfaceDetailsDto
{
    /// <summary>
    /// Each attachment ties a MAC address and a port state to the IDs of its network and its port.
    /// </summary>
    [JsonPropertyName("mac_addr")]
    public string MacAddress { get; set; }

    [JsonPropertyName("net_id")]
    public string NetworkId { get; set; }

    [JsonPropertyName("port_id")]
    public string PortId { get; set; }

    [JsonPropertyName("port_state")]
    public string PortState { get; set; }
}
