using Common.Exceptions;
using ErrorResponse;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Viis.Infrastructures.Dto.Settings.OpenStack;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario
{
    /// <summary>
    /// Validation methods for configuration svm switch-off scenario dto
    /// </summary>
    [SvmManagementLogTarget]
    public class SvmConfigScenarioControllerDtoValidator : SvmScenarioControllerDtoValidatorBase
    {
        /// <summary>
        /// Throws exception if SvmScenarioDto is not valid for confugration switch-off scenario
        /// </summary>
        /// <param name="dto">Svm Configuration Scenario Data Transfer Object</param>
        /// <param name="logger">Logger</param>
        /// <exception cref="HandlerException">Throws when DTO is null</exception>
        /// <exception cref="InvalidParameterFormatException">Throws when ParallelDeployments is less or equal then 0</exception>
        /// <exception cref="MandatoryParameterIsNotSpecifiedException">
        /// Throws when SvmConfigs are not specified or SvmConfigs are empty
        /// , InvalidParameterFormatException ( from  <see cref="ThrowIfInvalidKscSettings" />)
        /// , InvalidParameterFormatException ( from  <see cref="ThrowIfInvalidDnsSettings" />)
        /// ,  InvalidParameterFormatException ( from  <see cref="ThrowIfInvalidRootPassword" /> )
        /// , InvalidParameterFormatException (from <see cref="ThrowIfInvalidKlConfigAccount" />)
        /// <see cref="ThrowIfInvalidDeploymentInfo" />
        /// </exception>
        public static void ThrowIfInvalidSvmConfigScenario(SvmScenarioDto? dto, IComponentLogger logger)
        {
            // Checks run in a fixed order and stop at the first failure, so a client sees one
            // error per request.
            if (dto == null)
            {
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }

            // A null count passes, since the pattern matches only a value that is present and is
            // zero or below.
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
                if (svmConfig.SvmSettings == null)
                {
                    logger.Info("Mandatory svm settings are not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings));
                }

                if (string.IsNullOrWhiteSpace(svmConfig.SvmSettings.Password))
                {
                    logger.Info("Mandatory svm klconfig password is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings.Password));
                }

                // The scratch buffer is as long as the input, which always exceeds the decoded
                // size (4 chars decode to 3 bytes), so a failure here means bad base64, never a
                // buffer that is too short.
                if (Convert.TryFromBase64String(svmConfig.SvmSettings.Password,
                        new Span<byte>(new byte[svmConfig.SvmSettings.Password.Length]), out _) == false)
                {
                    logger.Info("Svm klconfig password is not a valid base64 string");
                    throw new InvalidParameterFormatException(nameof(svmConfig.SvmSettings.Password),
                        "Svm klconfig password is not a valid base64 string");
                }

                // KSC and DNS settings are optional and are validated only when supplied.
                if (svmConfig.SvmSettings.KscSettings != null)
                {
                    ThrowIfInvalidKscSettings(svmConfig.SvmSettings.KscSettings, logger);
                }

                if (svmConfig.SvmSettings.DnsSettings != null)
                {
                    ThrowIfInvalidDnsSettings(svmConfig.SvmSettings.DnsSettings, logger);
                }

                // The root password is optional; a null, empty or whitespace value skips the
                // check, and the null-conditional chain guards against absent account settings.
                if (string.IsNullOrWhiteSpace(svmConfig.SvmSettings.SvmAccountsSettings?.RootAccount?.Password) == false)
                {
                    ThrowIfInvalidRootPassword(svmConfig.SvmSettings.SvmAccountsSettings.RootAccount.Password, logger);
                }

                if (svmConfig.SvmSettings.SvmAccountsSettings?.KLConfigAccount != null)
                {
                    ThrowIfInvalidKlConfigAccount(svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount, logger);
                }

                // This must run before the SvmId check, which dereferences
                // DeploymentInfo.DeploymentTarget directly.
                ThrowIfInvalidDeploymentInfo(svmConfig.DeploymentInfo, logger);

                if (string.IsNullOrWhiteSpace(svmConfig.DeploymentInfo.DeploymentTarget.SvmId))
                {
                    logger.Info("Svm id is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException("SvmId");
                }
            }
        }

        /// <summary>
        /// Checks that the OpenStack configuration scenario settings are valid
        /// </summary>
        /// <param name="svmConfig"> Svm Deployment Configs</param>
        /// <param name="openStackDeploymentSettings">Open Stack Deployment Settings</param>
        /// <param name="logger">Logger</param>
        /// <exception cref="InvalidParameterFormatException"> Throws when static ip for svm is the same as the ip of the hypervisor or svm mask is invalid
        /// or Svm gateway is invalid or Out Interface is not valid or protection IpAddress is invalid or protection Float Ip is invalid </exception>
        public static void ValidateOpenStackConfigSettings(SvmConfigDto svmConfig, OpenStackDeploymentSettingsDto openStackDeploymentSettings, IComponentLogger logger)
        {
            // Network settings are optional; without them there is nothing to validate.
            if (openStackDeploymentSettings.NetworkSettings == null)
            {
                return;
            }

            // The svm DNS settings are passed in so the network settings can be checked against
            // them.
            ThrowIfInvalidOpenStackNetworkSettings(openStackDeploymentSettings.NetworkSettings, svmConfig.SvmSettings.DnsSettings, logger);
        }

        /// <summary>
        /// Is valid svm common configuration scenario settings
        /// </summary>
        /// <param name="svmConfig"> Svm Deployment Configs</param>
        /// <param name="commonDeploymentSettings">Common Deployment Settings</param>
        /// <param name="logger">Logger</param>
        /// <exception cref="InvalidParameterFormatException"> Throws when static ip for svm is the same as the ip of the hypervisor or svm mask is invalid
        /// or Svm gateway is invalid or protection IpAddress is invalid or protection Float Ip is invalid</exception>
        public static void ValidateCommonConfigSettings(SvmConfigDto svmConfig, CommonDeploymentSettingsDto commonDeploymentSettings, IComponentLogger logger)
        {
            // Network settings are optional here too; without them there is nothing to validate.
            if (commonDeploymentSettings.NetworkSettings == null)
            {
                return;
            }

            ThrowIfInvalidCommonNetworkSettings(commonDeploymentSettings.NetworkSettings, svmConfig.SvmSettings.DnsSettings, logger);
        }
    }
}
