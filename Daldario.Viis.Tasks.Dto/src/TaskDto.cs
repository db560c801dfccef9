/*
 * Describes one task for both XML and JSON output, and is built by DtoConverter from TaskInfo.
 * Where a property appears in both formats, it keeps the same name in each. Optional members are
 * left out of JSON when null, while id, times, state, type and progress are always written. The
 * result is carried by two properties, one per format, because each is ignored by the other
 * serializer.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

using Common.Attributes;

using ErrorResponse;

using Daldario.Viis.Infrastructures.Dto.TaskResults;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;

namespace Daldario.Viis.Tasks.Dto
{
    [XmlType("task")]
    public class TaskDto
    {
        [XmlAttribute("id")]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [XmlAttribute("created")]
        [JsonPropertyName("created")]
        public DateTime CreationTime { get; set; }

        [XmlAttribute("stateChanged")]
        [JsonPropertyName("stateChanged")]
        public DateTime StateChangeTime { get; set; }

        [XmlAttribute("changed")]
        [JsonPropertyName("changed")]
        public DateTime ProgressChangeTime { get; set; }

        /// <summary>
        /// StartTime has no XML mapping attribute, so XML uses the default element name StartTime
        /// while JSON uses startTime.
        /// </summary>
        [JsonPropertyName("startTime")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// Holds the string form of the state produced through DtoMappings, not the enum value
        /// itself.
        /// </summary>
        [XmlElement("state")]
        [JsonPropertyName("state")]
        [WrappingEnum(typeof(TaskState))]
        public string State { get; set; }

        [XmlElement("type")]
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [XmlElement("stage")]
        [JsonPropertyName("stage")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public string Stage { get; set; }

        [XmlElement("progress")]
        [JsonPropertyName("progress")]
        public int Progress { get; set; }

        [XmlElement("parentId")]
        [JsonPropertyName("parentId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public string ParentId { get; set; }

        [XmlArray("parameters")]
        [XmlArrayItem("parameter")]
        [JsonPropertyName("parameters")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public List<ParameterDto> Parameters { get; set; }

        /// <summary>
        /// Nested tasks use this same type, so a task tree serializes recursively. Null means the
        /// source had no child list.
        /// </summary>
        [XmlArray("children")]
        [XmlArrayItem("task")]
        [JsonPropertyName("children")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public List<TaskDto> ChildTasks { get; set; }

        [XmlElement("error")]
        [JsonPropertyName("error")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        public ErrorDto Error { get; set; }

        /// <summary>
        /// XML view of the result: ResultDto turns the object into an arbitrary element inside
        /// result, so no fixed schema applies to its content.
        /// </summary>
        [XmlElement("result")]
        [JsonIgnore]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        [DescribedDynamicType(typeof(DeploySvmTaskResult))]
        [DescribedDynamicType(typeof(CreateTenantTaskResult))]
        [DescribedDynamicType(typeof(DeleteTenantTaskResult))]
        [DescribedDynamicType(typeof(SaveProtectionReportTaskResult))]
        [DescribedDynamicType(typeof(bool))]
        public ResultDto XmlResult { get; set; }

        /// <summary>
        /// JSON view of the same result object. Both properties carry the same DescribedDynamicType
        /// list, so a new result type is listed on each.
        /// </summary>
        [JsonPropertyName("result")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [PropertyMetadata(isFilterable: false, isSortable: false, skipNull: true)]
        [DescribedDynamicType(typeof(DeploySvmTaskResult))]
        [DescribedDynamicType(typeof(CreateTenantTaskResult))]
        [DescribedDynamicType(typeof(DeleteTenantTaskResult))]
        [DescribedDynamicType(typeof(SaveProtectionReportTaskResult))]
        [DescribedDynamicType(typeof(bool))]
        [XmlIgnore]
        public object JsonResult { get; set; }
    }
}
