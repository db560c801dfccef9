using Common.Attributes;
using Daldario.Viis.Infrastructures.Model;
using System;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1
{
    /// <summary>
    /// Предупреждение по защищаемой инфраструктуре
    /// </summary>
    [XmlRoot("infrastructureWarning")]
    public class InfrastructureWarningDtoV1
    {
        /// <summary>
        /// Тип предупреждения защищаемой инфраструктуры.
        /// </summary>
        [XmlAttribute("type")]
        [WrappingEnum(typeof(InfrastructureWarningType))]
        public string WarningType { get; set; }

        /// <summary>
        /// Дата и время обнаружения предупреждения.
        /// </summary>
        [XmlAttribute("detectionDate")]
        public DateTime Timestamp { get; set; }
    }
}
