using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.TaskResults
{
    /// <summary>Результат задачи добавления ВМ безопасности.</summary>
    [XmlRoot("svm")]
    public class DeploySvmTaskResult
    {
        /// <summary>Идентификатор развернутой ВМ безопасности.</summary>
        /// <value>Идентификатор разверуной ВМ безопасности.</value>
        [XmlText]
        [JsonPropertyName("svmId")]
        public string SvmId { get; set; }
    }
}
