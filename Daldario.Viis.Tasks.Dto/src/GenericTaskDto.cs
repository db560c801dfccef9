/*
 * Describes a task for XML with a result typed as T, and nests child tasks of the same shape under
 * a children element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using ErrorResponse;

namespace Daldario.Viis.Tasks.Dto
{
    [XmlType("task")]
    public class GenericTaskDto<T>
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Written as the parentId attribute. ParentId below is a separate parentId element, and
        /// the two properties are not linked.
        /// </summary>
        [XmlAttribute("parentId")]
        public string ParentTaskId { get; set; }

        [XmlAttribute("created")]
        public DateTime CreationTime { get; set; }

        [XmlAttribute("stateChanged")]
        public DateTime StateChangeTime { get; set; }

        [XmlAttribute("changed")]
        public DateTime ProgressChangeTime { get; set; }

        [XmlElement("state")]
        public string State { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("stage")]
        public string Stage { get; set; }

        [XmlElement("progress")]
        public int Progress { get; set; }

        [XmlElement("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Each child is written as a task element inside children, using this same generic shape.
        /// </summary>
        [XmlArray("children")]
        [XmlArrayItem("task")]
        public List<GenericTaskDto<T>> FailedChildTasks { get; set; }

        [XmlElement("error")]
        public ErrorDto Error { get; set; }

        [XmlElement("result")]
        public GenericResultDto<T> Result { get; set; }
    }
}
