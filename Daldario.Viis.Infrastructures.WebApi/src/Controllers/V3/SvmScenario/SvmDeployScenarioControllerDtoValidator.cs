/*
 * Checks an SVM deploy-scenario DTO field by field in a fixed order and stops at the first
 * failure, logging a short Info message and then throwing. Missing values raise
 * MandatoryParameterIsNotSpecifiedException and malformed ones raise
 * InvalidParameterFormatException; a null DTO instead raises HandlerException with
 * ERR_CanNotParseRequestBody. Per-config KSC, password, DNS and deployment-info checks are
 * delegated to helpers in SvmScenarioControllerDtoValidatorBase. Two further public methods check
 * platform-specific deployment settings, OpenStack or common. Each requires an identifier and a
 * non-empty network list, then hands the networks and the config's DNS settings to the base
 * network checkers, which require DNS when any network uses static addressing.
 */
using Common;
using ErrorResponse;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Viis.Infrastructures.Dto.Settings.OpenStack;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;

[SvmManagementLogTarget]
public class SvmDeployScenarioControllerDtoValidator : SvmScenarioControllerDtoValidatorBase
{
    public static void ThrowIfInvalidSvmDeployScenario(SvmScenarioDto dto, IComponentLogger logger)
    {
        // A null DTO is reported as an unparseable request body, not as a missing parameter.
        if (dto is null)
        {
            throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
        }
        
        // Zero and negative counts are rejected, so 1 is the smallest accepted value.
        if (dto.ParallelDeployments <= 0)
        {
            logger.Info("Incorrect value for parallel deployments count");
            throw new Common.Exceptions.InvalidParameterFormatException(nameof(dto.ParallelDeployments), "Incorrect value for parallel deployments count");
        }

        if (dto.SvmImage is null)
        {
            logger.Info("Mandatory svm image is not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(dto.SvmImage));
        }
        
        // The image id and localization strings count as missing when null, empty or
        // whitespace-only.
        if (string.IsNullOrWhiteSpace(dto.SvmImage.SvmImageId))
        {
            logger.Info("Mandatory svm image description path is not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(dto.SvmImage.SvmImageId));
        }
        
        if (string.IsNullOrWhiteSpace(dto.SvmImage.Localization))
        {
            logger.Info("Mandatory svm image localization is not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(dto.SvmImage.Localization));
        }
        
        // A null list and an empty list are both reported as missing configs.
        if (dto.SvmConfigs is null || dto.SvmConfigs.IsEmpty())
        {
            logger.Info("Mandatory svm deployment configs are not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(dto.SvmConfigs));
        }

        // Configs are checked in list order, and the first bad one throws. The exception does not
        // say which config failed, and configs after it are not checked.
        foreach (var svmConfig in dto.SvmConfigs)
        {
            if (svmConfig.SvmSettings is null)
            {
                logger.Info("Mandatory svm settings are not specified");
                throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings));
            }

            if (string.IsNullOrWhiteSpace(svmConfig.SvmSettings.Name))
            {
                logger.Info("Mandatory svm name is not specified");
                throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings.Name));
            }

            // The null-forgiving operator is justified by the whitespace check just above. A name
            // that is present but is not a hostname, for example one containing a space, is
            // reported as a format error.
            if (!NetworkAddressChecker.IsHostName(svmConfig.SvmSettings.Name!))
            {
                logger.Info("SVM name is not a valid hostname");
                throw new Common.Exceptions.InvalidParameterFormatException("SVM name", "SVM name is not a valid hostname"); 
            }

            if (svmConfig.SvmSettings.KscSettings is null)
            {
                logger.Info("Mandatory ksc settings are not specified");
                throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings.KscSettings));
            }

            // This call must stay after the null check, because the helper reads KscSettings
            // members without guarding for null.
            ThrowIfInvalidKscSettings(svmConfig.SvmSettings.KscSettings, logger);
            
            if (svmConfig.SvmSettings.SvmAccountsSettings is null)
            {
                logger.Info("No svm accounts are specified");
                throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(svmConfig.SvmSettings.SvmAccountsSettings));
            }

            // A missing RootAccount collapses to a null password here, so it is reported the same
            // way as an empty password.
            var rootAccountPassword = svmConfig.SvmSettings.SvmAccountsSettings.RootAccount?.Password;
            
            if (string.IsNullOrWhiteSpace(rootAccountPassword))
            {
                logger.Info("Mandatory root account password is not specified");
                throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException("Root account password");
            }

            // The helper first requires valid base64 and then applies the password policy to the
            // decoded text.
            ThrowIfInvalidRootPassword(rootAccountPassword, logger);
            
            // A null KLConfigAccount is allowed through to the helper, which reports it as a
            // missing password.
            ThrowIfInvalidKlConfigAccount(svmConfig.SvmSettings.SvmAccountsSettings.KLConfigAccount, logger);
            
            // DNS settings are optional at this point. They become required only when a network
            // uses static addressing, and that rule is enforced by the base network checkers.
            if (svmConfig.SvmSettings.DnsSettings is not null)
            {
                ThrowIfInvalidDnsSettings(svmConfig.SvmSettings.DnsSettings, logger);
            }

            // A null DeploymentInfo is detected inside the helper, not here.
            ThrowIfInvalidDeploymentInfo(svmConfig.DeploymentInfo, logger);
        }
    }

    /// <summary>
    /// This method is not called from ThrowIfInvalidSvmDeployScenario. It checks the flavor id and
    /// requires at least one network. The svmConfig's SvmSettings is dereferenced with the
    /// null-forgiving operator, so callers must pass a config whose SvmSettings is non-null, as
    /// ThrowIfInvalidSvmDeployScenario demands.
    /// </summary>
    public static void ValidateOpenStackDeploySettings(
        SvmConfigDto svmConfig,
        OpenStackDeploymentSettingsDto openStackDeploymentSettings,
        IComponentLogger logger)
    {
        if (string.IsNullOrWhiteSpace(openStackDeploymentSettings.FlavorId))
        {
            logger.Info("Flavor id is not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(OpenStackDeploymentSettingsDto.FlavorId));
        }

        if (openStackDeploymentSettings.NetworkSettings is null || openStackDeploymentSettings.NetworkSettings.IsEmpty())
        {
            logger.Info("Network setting are not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(OpenStackDeploymentSettingsDto.NetworkSettings));
        }
        
        // DNS settings are passed through so that a statically addressed port can make them
        // mandatory; they may be null.
        ThrowIfInvalidOpenStackNetworkSettings(openStackDeploymentSettings.NetworkSettings, svmConfig.SvmSettings!.DnsSettings, logger);
    }
    
    /// <summary>
    /// This is the non-OpenStack counterpart of the method above. It needs a storage id and at
    /// least one network, and it has the same non-null SvmSettings precondition.
    /// </summary>
    public static void ValidateCommonDeploySettings(
        SvmConfigDto svmConfig,
        CommonDeploymentSettingsDto commonDeploymentSettings,
        IComponentLogger logger)
    {
        if (string.IsNullOrWhiteSpace(commonDeploymentSettings.StorageId))
        {
            logger.Info("Storage id is not specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(commonDeploymentSettings.StorageId));
        }

        if (commonDeploymentSettings.NetworkSettings is null || commonDeploymentSettings.NetworkSettings.IsEmpty())
        {
            logger.Info("No networks for svm are specified");
            throw new Common.Exceptions.MandatoryParameterIsNotSpecifiedException(nameof(commonDeploymentSettings.NetworkSettings));
        }
        
        // The common network checker also enforces that exactly one network is marked primary.
        ThrowIfInvalidCommonNetworkSettings(commonDeploymentSettings.NetworkSettings, svmConfig.SvmSettings!.DnsSettings, logger);
    }
}
