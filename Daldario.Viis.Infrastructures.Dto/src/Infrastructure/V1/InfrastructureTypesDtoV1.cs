/*
 * Holds the list of infrastructure type names, which XmlSerializer writes as repeated
 * infrastructureType elements directly under the infrastructureTypes root, each string tagged as a
 * wrapped InfrastructureType value.
 */
using Common.Attributes;
using Daldario.Viis.Infrastructures.Model;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1
{
    /// <summary>
    /// Список типов инфраструктур
    /// </summary>
    [XmlRoot("infrastructureTypes")]
    public class InfrastructureTypesDtoV1
    {
        public InfrastructureTypesDtoV1()
        {
            // Items starts empty so code filling this DTO can add names without a null check.
            Items = new List<string>();
        }

        /// <summary>
        /// Список строк типов инфраструктур
        /// </summary>
        [XmlElement("infrastructureType")]
        [WrappingEnum(typeof(InfrastructureType))]
        public List<string> Items { get; set; }
    }
}
