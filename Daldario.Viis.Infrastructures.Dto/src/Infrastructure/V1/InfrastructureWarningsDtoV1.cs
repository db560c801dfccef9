using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1
{
    /// <summary>
    /// Предупреждения по защищаемой инфраструктуре
    /// </summary>
    [XmlRoot("warnings")]
    public class InfrastructureWarningsDtoV1
    {
        /// <summary>
        /// Items starts empty so that a warnings element with no infrastructureWarning children
        /// still gives a list that can be enumerated. It is the object that InfrastructureDtoV1
        /// creates by default.
        /// </summary>
        public InfrastructureWarningsDtoV1()
        {
            Items = new List<InfrastructureWarningDtoV1>();
        }

        /// <summary>
        /// Предупреждения по защищаемой инфраструктуре
        /// </summary>
        [XmlElement("infrastructureWarning")]
        public List<InfrastructureWarningDtoV1> Items { get; set; }
    }
}
