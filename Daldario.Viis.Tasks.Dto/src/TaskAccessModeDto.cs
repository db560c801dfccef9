using System.Xml.Serialization;

namespace Daldario.Viis.Tasks.Dto
{
    /// <summary>
    /// Task access rights
    /// </summary>
    public enum TaskAccessModeDto
    {
        /// <summary>
        /// No restrictions
        /// </summary>
        [XmlEnum("noRestrictions")]
        NoRestrictions,

        /// <summary>
        /// Allow specified users and roles to control task execution
        /// </summary>
        [XmlEnum("allowSpecifiedToControl")]
        AllowSpecifiedToControl
    }
}
