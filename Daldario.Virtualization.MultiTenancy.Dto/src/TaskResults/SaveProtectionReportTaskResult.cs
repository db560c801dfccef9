/*
 * Wraps a saved protection report id, written as the root element's text in XML and as id in JSON.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

[XmlRoot("report")]
public class SaveProtectionReportTaskResult
{
    [JsonPropertyName("id")]
    [XmlText]
    public string? Id { get; set; }
}
