/*
 * Wraps infrastructure DTOs; XmlSerializer writes each item as an infrastructure element directly
 * under the infrastructures root, with no extra wrapper element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1
{
    /// <summary>
    /// Список инфраструктур
    /// </summary>
    [XmlRoot("infrastructures")]
    public class InfrastructuresDtoV1
    {
        public InfrastructuresDtoV1()
        {
            // Items starts empty so entries can be added without a null check.
            Items = new List<InfrastructureDtoV1>();
        }

        /// <summary>
        /// Список объектов
        /// </summary>
        [XmlElement("infrastructure")]
        public List<InfrastructureDtoV1> Items { get; set; }
    }
}
