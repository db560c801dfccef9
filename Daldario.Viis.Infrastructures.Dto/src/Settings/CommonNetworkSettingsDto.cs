using Common.Attributes;
using Daldario.Virtualization3.Interfaces.Models;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings
{
    /// <summary>
    /// Подобие сетевых настроек с vCenter
    /// </summary>
    public class CommonNetworkSettingsDto
    {
        /// <summary>
        /// Идентификатор сети
        /// </summary>
        [JsonPropertyName("id")]
        public string NetworkId { get; set; }

        /// <summary>
        /// Сетевой адаптер является основным?
        /// </summary>
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("isPrimary")]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Тип сетевой конфигурации
        /// </summary>
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(NetworkAddressingType))]
        public string NetworkAddressingType { get; set; }

        /// <summary>
        /// IP-адрес
        /// </summary>
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Маска подсети.
        /// </summary>
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("mask")]
        public string Mask { get; set; }

        /// <summary>
        /// Шлюз по умолчанию.
        /// </summary>
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("gateway")]
        public string Gateway { get; set; }

        /// <summary>
        /// Идентификатор VLAN.
        /// </summary>
        [PropertyMetadata(false, false, true)]
        [JsonPropertyName("vlanId")]
        public int? VlanId { get; set; }
    }
}
