/*
 * Describes who may control a task: an access mode plus role and user lists. Each list entry is
 * written as its own repeated element, without a wrapper.
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    /// <summary>
    /// Controlling a task execution access rights
    /// </summary>
    [XmlType("taskAccessPolicy")]
    public class TaskAccessPolicyDto
    {
        [XmlElement("mode")]
        public TaskAccessModeDto Mode { get; set; }

        [XmlElement("specifiedRoles")]
        public string[] SpecifiedRoles { get; set; }

        [XmlElement("specifiedUsers")]
        public string[] SpecifiedUsers { get; set; }
    }
}
