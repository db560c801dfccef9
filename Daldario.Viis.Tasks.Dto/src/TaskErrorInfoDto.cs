using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    /// <summary>
    /// Task error info
    /// </summary>
    [XmlType("taskErrorInfo")]
    public class TaskErrorInfoDto
    {
        /// <summary>
        /// Error code
        /// </summary>
        [XmlElement("code")]
        public string Code { get; set; }

        /// <summary>
        /// Short error description
        /// </summary>
        [XmlElement("title")]
        public string Title { get; set; }

        /// <summary>
        /// Detailed error description
        /// </summary>
        [XmlElement("detail")]
        public string Detail { get; set; }

        /// <summary>
        /// Failed child tasks
        /// </summary>
        [XmlArray("failedChildTasks")]
        [XmlArrayItem("id")]
        public string[] FailedChildTaskIds { get; set; }
    }
}
