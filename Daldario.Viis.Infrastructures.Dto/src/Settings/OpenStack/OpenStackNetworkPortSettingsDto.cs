using Common.Attributes;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Virtualization3.Interfaces.Models;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Settings.OpenStack
{
    /// <summary>
    /// Настройки сетевого адаптера ВМ во время развертывания в OpenStack
    /// </summary>
    public class OpenStackNetworkPortSettingsDto
    {
        /// <summary>
        /// Признак адаптера ВМ является основным
        /// </summary>
        [JsonPropertyName("isPrimary")]
        [PropertyMetadata(false, false, true)]
        public bool? IsPrimary { get; set; }

        /// <summary>
        /// Сетевые параметры сетевых интерфейсов каждой виртуальной машины
        /// </summary>
        [JsonPropertyName("type")]
        [WrappingEnum(typeof(NetworkAddressingType))]
        public string NetworkAddressingTypeString { get; set; }

        /// <summary>
        /// IP адреса
        /// </summary>
        [JsonPropertyName("ipAddresses")]
        [PropertyMetadata(false, false, true)]
        public string[] IpAddresses { get; set; }

        /// <summary>
        /// Маска подсети
        /// </summary>
        [JsonPropertyName("mask")]
        [PropertyMetadata(false, false, true)]
        public string Mask { get; set; }

        /// <summary>
        /// Шлюз по умолчанию
        /// </summary>
        [JsonPropertyName("gateway")]
        [PropertyMetadata(false, false, true)]
        public string Gateway { get; set; }

        /// <summary>
        /// Идентификатор VLAN
        /// </summary>
        [JsonPropertyName("vlanId")]
        [PropertyMetadata(false, false, true)]
        public int? VlanId { get; set; }

        /// <summary>
        /// Признак использования безопасности порта
        /// </summary>
        [JsonPropertyName("portSecurityEnabled")]
        [PropertyMetadata(false, false, true)]
        public bool? PortSecurityEnabled { get; set; }

        /// <summary>
        /// Идентификаторы групп безопасности
        /// </summary>
        [JsonPropertyName("securityGroupIds")]
        [PropertyMetadata(false, false, true)]
        public string[] SecurityGroupIds { get; set; }
    }
}
