/*
 * Wraps tenants under a tenants XML root with one unwrapped tenant element each, and as a tenants
 * array in JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto;

[XmlRoot("tenants")]
public class TenantListDto
{
    [JsonPropertyName("tenants")]
    [XmlElement("tenant")]
    public TenantDto[]? Items { get; set; }
}
