using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Inventory
{
    /// <summary>
    /// Обертка вокруг объекта инспектора и расположений ВМ.
    /// </summary>
    public class ObjectsDto
    {
        /// <summary>
        /// Все расположения виртуальных машин в инфраструктуре.
        /// </summary>
        [JsonPropertyName("locations")]
        public List<VmLocationDto> Locations { get; set; }

        /// <summary>
        /// Все виртуальные машины инфраструктуры.
        /// </summary>
        [JsonPropertyName("vms")]
        public List<VmDto> Vms { get; set; }
    }
}
