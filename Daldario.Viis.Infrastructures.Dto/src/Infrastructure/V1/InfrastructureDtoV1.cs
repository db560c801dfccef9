using Common.Attributes;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Models;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1
{
    /// <summary>
    /// Сущность инфраструктуры
    /// </summary>
    [XmlRoot("infrastructure")]
    public class InfrastructureDtoV1
    {
        /// <summary>
        /// Warnings is created up front, so a record read from XML without a warnings element still
        /// has an empty warnings list. Code that goes through Warnings.Items therefore needs no
        /// null check there. Most fields carry PropertyMetadata flags, and Password is marked
        /// write-only. UpdatePeriodSeconds is a plain int, so it defaults to zero when the element
        /// is absent. The status, error, edition and type values are held as strings wrapped to
        /// enums rather than as the enums themselves.
        /// </summary>
        public InfrastructureDtoV1()
        {
            // Removing this line would give null Warnings on input that lacks the element.
            Warnings = new InfrastructureWarningsDtoV1();
        }

        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [XmlAttribute("id")]
        [PropertyMetadata(false, true, false)]
        public string Id { get; set; }

        /// <summary>
        /// Тип инфраструктуры
        /// </summary>
        [XmlAttribute("type")]
        [WrappingEnum(typeof(InfrastructureType))]
        public string Type { get; set; }

        /// <summary>
        /// Протокол
        /// </summary>
        [XmlElement("protocol")]
        [PropertyMetadata(false, false, true)]
        public string Protocol { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        [XmlElement("address")]
        public string Address { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [XmlElement("name")]
        [PropertyMetadata(false, true, false)]
        public string Name { get; set; }

        /// <summary>
        /// Версия
        /// </summary>
        [XmlElement("version")]
        [PropertyMetadata(false, true, false)]
        public string Version { get; set; }

        /// <summary>
        /// Домен
        /// </summary>
        [XmlElement("domain")]
        [PropertyMetadata(false, false, true)]
        public string Domain { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        [XmlElement("username")]
        public string Username { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        [XmlElement("password")]
        [PropertyMetadata(isWriteOnly: true)]
        public string Password { get; set; }

        /// <summary>
        /// Состояние подключения
        /// </summary>
        [XmlElement("connectionStatus")]
        [WrappingEnum(typeof(ConnectionStatus))]
        [PropertyMetadata(false, true, false)]
        public string Status { get; set; }

        /// <summary>
        /// Детальное описание ошибки подключения, в случае неудачи подключения к инфраструктуре.
        /// </summary>
        [XmlElement("connectionError")]
        [WrappingEnum(typeof(ConnectionError))]
        [PropertyMetadata(false, true, false)]
        public string ConnectionError { get; set; }

        /// <summary>
        /// Периодичность обновления данных с
        /// защищаемой инфраструктурой в секундах.
        /// </summary>
        [XmlElement("updatePeriodSeconds")]
        [PropertyMetadata(false, true, false)]
        public int UpdatePeriodSeconds { get; set; }

        /// <summary>
        /// Предупреждения по защищаемой инфраструктуре
        /// </summary>
        [XmlElement("warnings")]
        [PropertyMetadata(false, true, false)]
        public InfrastructureWarningsDtoV1 Warnings { get; set; }

        /// <summary>
        /// Поддерживаемые возможности инфраструктуры
        /// </summary>
        [XmlElement("edition")]
        [PropertyMetadata(false, true, true)]
        public string Edition { get; set; }
    }
}
