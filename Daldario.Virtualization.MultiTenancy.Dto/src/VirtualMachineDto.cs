/*
 * Maps a virtual machine to XML and JSON, keeping created and updated times as strings on the
 * wire. The string properties hold the state; CreatedTime and UpdatedTime hold nothing themselves
 * and convert on every get and set, exposing the strings as UTC DateTime values.
 */
using System;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using Common.Attributes;

namespace Daldario.Virtualization.MultiTenancy.Dto;

[XmlRoot("vm")]
public class VirtualMachineDto
{
    [JsonPropertyName("id")]
    [XmlAttribute("id")]
    [PropertyMetadata]
    public string? Id { get; set; }

    [JsonPropertyName("biosId")]
    [XmlAttribute("biosId")]
    public string? BiosId { get; set; }

    [JsonPropertyName("created")]
    [XmlAttribute("created")]
    [PropertyMetadata]
    public string? CreatedTimeString { get; set; }

    [JsonIgnore]
    [XmlIgnore]
    public DateTime? CreatedTime
    {
        // Null or empty text reads as null; other text is parsed with the invariant culture and
        // converted to UTC, so text without an offset is taken as local time first. Unparseable
        // text throws on each read.
        get => string.IsNullOrEmpty(CreatedTimeString)
            ? null
            : DateTime.Parse(CreatedTimeString, CultureInfo.InvariantCulture).ToUniversalTime();
        // Stores the round-trip "o" format after converting to UTC, so the string ends in Z and
        // parses back to the same instant; null clears the string.
        set => CreatedTimeString = value?.ToUniversalTime().ToString("o");
    }

    /// <summary>
    /// Unlike created, updated is dropped from JSON output when null.
    /// </summary>
    [JsonPropertyName("updated")]
    [XmlAttribute("updated")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: true, isNullable: true)]
    public string? UpdatedTimeString { get; set; }

    [JsonIgnore]
    [XmlIgnore]
    public DateTime? UpdatedTime
    {
        get => string.IsNullOrEmpty(UpdatedTimeString)
            ? null
            : DateTime.Parse(UpdatedTimeString, CultureInfo.InvariantCulture).ToUniversalTime();
        set => UpdatedTimeString = value?.ToUniversalTime().ToString("o");
    }

    [JsonPropertyName("name")]
    [XmlElement("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: false, isNullable: true)]
    public string? Name { get; set; }

    [JsonPropertyName("userData")]
    [XmlElement("userData")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [PropertyMetadata(isSecret: false, isReadOnly: false, isNullable: true)]
    public string? UserData { get; set; }
}
