/*
 * Wraps a list of tasks, written as repeated task elements directly under tasks in XML.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    [XmlTypeAttribute("tasks")]
    public class TaskListDto
    {
        [JsonPropertyName("tasks")]
        [XmlElement("task")]
        public TaskDto[] Items { get; set; }
    }
}
