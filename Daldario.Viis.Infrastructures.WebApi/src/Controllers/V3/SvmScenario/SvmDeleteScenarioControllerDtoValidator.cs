using Common.Exceptions;
using ErrorResponse;
using Daldario.VIIS.Logging;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.VIIS.Logging.Filters.Attributes;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario
{
    /// <summary>
    /// Validation methods for svm deletion scenario dto.
    /// </summary>
    [SvmManagementLogTarget]
    public class SvmDeleteScenarioControllerDtoValidator : SvmScenarioControllerDtoValidatorBase
    {
        /// <summary>
        /// Throws exception if SvmScenarioDto is not valid for svm deletion scenario
        /// </summary>
        /// <param name="dto">Svm Deletion Scenario Data Transfer Object</param>
        /// <param name="logger">Logger</param>
        /// <exception cref="HandlerException">Throws when DTO is null.</exception>
        /// <exception cref="InvalidParameterFormatException">Throws when ParallelDeployments is less or equal then 0.</exception>
        /// <exception cref="MandatoryParameterIsNotSpecifiedException">
        /// Throws when SvmConfigs are not specified or SvmConfigs are empty.
        /// Throws when svm identifier is not specified.
        /// </exception>
        /// <see cref="ThrowIfInvalidDeploymentInfo" />
        public static void ThrowIfInvalidSvmDeleteScenario(SvmScenarioDto? dto, IComponentLogger logger)
        {
            // Deletion checks only the count and the targets; svm settings are not required for
            // this scenario.
            if (dto == null)
            {
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }

            if (dto.ParallelDeployments is <= 0)
            {
                logger.Info("Incorrect value for parallel deployments count");
                throw new InvalidParameterFormatException(nameof(dto.ParallelDeployments), "Incorrect value for parallel deployments count");
            }

            if (dto.SvmConfigs == null || dto.SvmConfigs.IsEmpty())
            {
                logger.Info("Mandatory svm deployment configs are not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.SvmConfigs));
            }

            foreach (var svmConfig in dto.SvmConfigs)
            {
                // This must run before the SvmId check, which reads
                // DeploymentInfo.DeploymentTarget without null checks.
                ThrowIfInvalidDeploymentInfo(svmConfig.DeploymentInfo, logger);

                // A target must name an existing svm to delete; whitespace counts as not
                // specified.
                if (string.IsNullOrWhiteSpace(svmConfig.DeploymentInfo.DeploymentTarget.SvmId))
                {
                    logger.Info("Svm id is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException("SvmId");
                }
            }
        }
    }
}
