using Common.Attributes;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx
{
    /// <summary>
    /// Результат тестового подключения к NSX инфраструктуре.
    /// </summary>
    [XmlRoot("nsxTTestConnectionResult")]
    public class NsxTTestConnectionResultDto
    {
        /// <summary>
        /// Статус тестового подключения.
        /// </summary>
        [XmlElement("status")]
        [WrappingEnum(typeof(NsxTTestConnectionStatus))]
        public string Status { get; set; }

        /// <summary>
        /// Сообщение.
        /// </summary>
        [XmlElement("message")]
        [PropertyMetadata(false, false, true)]
        public string Message { get; set; }
    }
}
