using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Scenarios
{
    /// <summary>
    /// Расположение, в котором будет развернут данный экземпляр SVM.
    /// </summary>
    public class SvmDeploymentLocationDto
    {
        /// <summary>
        /// Id расположения.
        /// </summary>
        [JsonPropertyName("id")]
        public string Id { get; set; }
    }
}
