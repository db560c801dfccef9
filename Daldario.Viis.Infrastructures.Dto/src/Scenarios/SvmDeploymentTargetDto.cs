using Common.Attributes;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Scenarios
{
    /// <summary>
    /// Информация о месте и способе развертывания экземпляра защищаемой машины.
    /// </summary>
    public class SvmDeploymentTargetDto
    {
        /// <summary>
        /// Идентификатор инфраструктуры, в которой будет разворачиваться экземпляр защищаемой ВМ.
        /// </summary>
        [JsonPropertyName("infrastructureId")]
        public string InfrastructureId { get; set; }

        /// <summary>
        /// Идентификатор защищаемой ВМ, для которой развертывается экземпляр.
        /// </summary>
        [JsonPropertyName("svmId")]
        [PropertyMetadata(false, false, true)]
        public string SvmId { get; set; }

        /// <summary>
        /// Расположение, в котором будет развернут данный экземпляр SVM.
        /// </summary>
        [JsonPropertyName("location")]
        public SvmDeploymentLocationDto DeploymentLocation { get; set; }
    }
}
