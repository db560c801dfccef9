/*
 * Carries the created tenant in both JSON and XML. In XML the id and both timestamps are
 * attributes and the rest are elements. In JSON the optional fields drop out when null.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Common.Attributes;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;

namespace Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

/// <summary>
/// The tenant that a create-tenant task made, under the same names as TenantDto.
/// </summary>
[XmlRoot("tenant")]
public class CreateTenantTaskResult
{
    [JsonPropertyName("id")]
    [XmlAttribute("id")]
    public string? Id { get; set; }

    /// <summary>
    /// DateTime is non-nullable, so an unset time is written as DateTime.MinValue rather than left
    /// out.
    /// </summary>
    [JsonPropertyName("created")]
    [XmlAttribute("created")]
    public DateTime CreatedTime { get; set; }

    [JsonPropertyName("updated")]
    [XmlAttribute("updated")]
    public DateTime UpdatedTime { get; set; }

    [JsonPropertyName("name")]
    [XmlElement("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    [XmlElement("description")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Description { get; set; }

    [JsonPropertyName("userData")]
    [XmlElement("userData")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? UserData { get; set; }

    [JsonPropertyName("vKsc")]
    [XmlElement("vKsc")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public CreatedVKsc? VKsc { get; set; }

    /// <summary>
    /// A string whose allowed values WrappingEnum ties to TenantStatus. In JSON it is written even
    /// when null.
    /// </summary>
    [JsonPropertyName("status")]
    [XmlElement("status")]
    [WrappingEnum(typeof(TenantStatus))]
    public string? Status { get; set; }
}
