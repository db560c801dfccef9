using Common.Attributes;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx
{
    /// <summary>
    /// Параметры подключения к NSX-T.
    /// </summary>
    [XmlRoot("nsxTConnectionInfo")]
    public class NsxTConnectionInfoDto
    {
        [XmlElement("address")]
        public string Address { get; set; }

        [XmlElement("username")]
        public string Username { get; set; }

        /// <summary>
        /// Пароль; в ответах не передается.
        /// </summary>
        [XmlElement("password")]
        [PropertyMetadata(false, false, true)]
        public string Password { get; set; }
    }
}
