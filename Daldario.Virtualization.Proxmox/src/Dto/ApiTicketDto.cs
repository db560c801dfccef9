/*
 * Holds the login reply: the ticket sent back as the PVEAuthCookie cookie, the CSRF token for
 * writing requests, and the granted capabilities.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Proxmox.Dto;

// Ref.:
// - https://pve.proxmox.com/wiki/Proxmox_VE_API#Authentication
public class ApiTicketDto
{
    [JsonPropertyName("CSRFPreventionToken")]
    public string CsrfPreventionToken { get; set; }

    [JsonPropertyName("ticket")]
    public string Ticket { get; set; }

    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonPropertyName("cap")]
    public CapabilitiesDto Capabilities { get; set; }
}
