/*
 * Maps a tenant between XML and JSON, with id and timestamps as XML attributes and the other
 * fields as child elements. PropertyMetadata from Common.Attributes marks most properties, some
 * with explicit secret, read-only and nullable flags. WrappingEnum names the TenantStatus and
 * TenantType enum types on Status and Type, which are held as strings.
 */
using System;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Common.Attributes;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;

namespace Daldario.Virtualization.MultiTenancy.Dto;

[XmlRoot("tenant")]
public class TenantDto
{
    [JsonPropertyName("id")]
    [XmlAttribute("id")]
    [PropertyMetadata]
    public string? Id { get; set; }

    /// <summary>
    /// CreatedTime and UpdatedTime are not nullable, so a missing attribute or key leaves
    /// DateTime.MinValue rather than null.
    /// </summary>
    [JsonPropertyName("created")]
    [XmlAttribute("created")]
    [PropertyMetadata]
    public DateTime CreatedTime { get; set; }

    [JsonPropertyName("updated")]
    [XmlAttribute("updated")]
    [PropertyMetadata]
    public DateTime UpdatedTime { get; set; }

    [JsonPropertyName("name")]
    [XmlElement("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Description, UserData and VKsc are left out of JSON output when null; XmlSerializer also
    /// omits null elements by default, so both formats drop them.
    /// </summary>
    [JsonPropertyName("description")]
    [XmlElement("description")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: false, isNullable: true)]
    public string? Description { get; set; }

    [JsonPropertyName("userData")]
    [XmlElement("userData")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: false, isNullable: true)]
    public string? UserData { get; set; }
    
    [JsonPropertyName("vKsc")]
    [XmlElement("vKsc")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: false, isNullable: true)]
    public VKscDto? VKsc { get; set; }
    
    [JsonPropertyName("status")]
    [XmlElement("status")]
    [PropertyMetadata]
    [WrappingEnum(typeof(TenantStatus))]
    public string? Status { get; set; }

    [JsonPropertyName("type")]
    [XmlElement("type")]
    [WrappingEnum(typeof(TenantType))]
    public string? Type { get; set; }
}
