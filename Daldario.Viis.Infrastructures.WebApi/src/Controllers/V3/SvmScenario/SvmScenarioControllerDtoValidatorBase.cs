/*
 * Holds shared static checks used by the SVM scenario validators. Each check logs an Info line and
 * throws on the first problem it finds: MandatoryParameterIsNotSpecifiedException for absent
 * values and InvalidParameterFormatException for malformed ones, which the controller's exception
 * filter maps to 400. Passwords arrive base64-encoded. They are checked for valid base64, then
 * decoded as UTF-8 and run through PasswordValidator, where only errors throw and warnings are
 * just logged. The network checkers require exactly one primary entry, full IPv4 address, mask and
 * gateway data for static addressing, and DNS settings whenever any entry is static.
 */
using System;
using System.Linq;
using Common;
using Common.Exceptions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Viis.Infrastructures.Dto.Settings.OpenStack;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;

public class SvmScenarioControllerDtoValidatorBase
{
    protected static void ThrowIfInvalidDnsSettings(DnsSettingsDto dnsSettings, IComponentLogger logger)
    {
        if (string.IsNullOrWhiteSpace(dnsSettings.Main))
        {
            logger.Info("Svm network main dns server is not specified");
            throw new MandatoryParameterIsNotSpecifiedException($"{nameof(DnsSettingsDto.Main)} DNS address");
        }

        if (!NetworkAddressChecker.IsIPv4(dnsSettings.Main))
        {
            logger.Info("Svm network main dns server is invalid");
            throw new InvalidParameterFormatException(
                $"{nameof(DnsSettingsDto.Main)} DNS address",
                $"{nameof(DnsSettingsDto.Main)} DNS address must be valid {nameof(NetworkAddressChecker.IsIPv4)} address");
        }
        
        // A blank alternative server counts as absent, so validation ends successfully here.
        if (string.IsNullOrWhiteSpace(dnsSettings.Alternative))
        {
            return;
        }

        if (!NetworkAddressChecker.IsIPv4(dnsSettings.Alternative))
        {
            logger.Info("Svm network alternative dns server is invalid");
            throw new InvalidParameterFormatException(
                $"{nameof(DnsSettingsDto.Alternative)} DNS address",
                $"{nameof(DnsSettingsDto.Alternative)} DNS address must be valid {nameof(NetworkAddressChecker.IsIPv4)} address");
        }
    }
    
    /// <summary>
    /// The KSC checks run in this order: address, language, SSL port, then port. The first failure
    /// throws. The address must be accepted by SecurityCenterHostAddress.TryCreate, and each port
    /// must be present and accepted by ServicePort.TryCreate; the created values are discarded.
    /// </summary>
    protected static void ThrowIfInvalidKscSettings(KscSettingsDto kscSettings, IComponentLogger logger)
    {
        if (string.IsNullOrWhiteSpace(kscSettings.Address))
        {
            logger.Info("Mandatory KSC address is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("KSC address");
        }

        if (!SecurityCenterHostAddress.TryCreate(kscSettings.Address, out _))
        {
            logger.Info("Invalid KSC address format");
            throw new InvalidParameterFormatException("KSC address", "Invalid KSC address format");
        }

        if (string.IsNullOrWhiteSpace(kscSettings.Language))
        {
            logger.Info("Mandatory KSC language is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("KSC language");
        }

        if (kscSettings.SslPort is null)
        {
            logger.Info("Mandatory KSC SSL port is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("KSC SSL port");
        }

        if (!ServicePort.TryCreate(kscSettings.SslPort.Value, out _))
        {
            logger.Info("Invalid KSC SSL port format");
            throw new InvalidParameterFormatException("KSC SSL port", "Invalid KSC SSL port format");
        }
        
        if (kscSettings.Port is null)
        {
            logger.Info("Mandatory KSC port is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("KSC port");
        }

        if (!ServicePort.TryCreate(kscSettings.Port.Value, out _))
        {
            logger.Info("Invalid KSC port format");
            throw new InvalidParameterFormatException("KSC port", "Invalid KSC port format");
        }
    }
    
    protected static void ThrowIfInvalidRootPassword(string rootPassword, IComponentLogger logger)
    {
        // The buffer is as long as the input string, and base64 decodes every 4 characters into at
        // most 3 bytes. For example, 8 characters decode to at most 6 bytes. So this call fails
        // only on bad format, never because the buffer is too small.
        if (!Convert.TryFromBase64String(rootPassword, new Span<byte>(new byte[rootPassword.Length]), out _))
        {
            logger.Info("Root account password is not a valid base64 string");
            throw new InvalidParameterFormatException("rootPassword", "Root account password is not a valid base64 string");
        }

        // Running this after the base64 check matters, because ThrowIfInvalidPassword calls
        // Convert.FromBase64String, which throws FormatException on input that is not base64.
        ThrowIfInvalidPassword(rootPassword, "root", logger);
    }
    
    protected static void ThrowIfInvalidKlConfigAccount(KLConfigAccountSettingsDto? kLConfigAccountSettings, IComponentLogger logger)
    {
        // A null settings object and a null password both end up as null here and are reported as
        // a missing password.
        var klConfigAccountPassword = kLConfigAccountSettings?.Password;
        
        if (string.IsNullOrWhiteSpace(klConfigAccountPassword))
        {
            logger.Info("Mandatory klconfig account password is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("KLConfig account password");
        }

        // The same buffer sizing as for the root password means this call can only fail because of
        // format.
        if (!Convert.TryFromBase64String(klConfigAccountPassword, new Span<byte>(new byte[klConfigAccountPassword.Length]), out _))
        {
            logger.Info("Klconfig account password is not a valid base64 string");
            throw new InvalidParameterFormatException("klConfigAccountPassword", "Klconfig account password is not a valid base64 string");
        }

        ThrowIfInvalidPassword(klConfigAccountPassword, "klconfig", logger);
    }
    
    protected static void ThrowIfInvalidDeploymentInfo(SvmDeploymentInfoDto svmDeploymentInfo, IComponentLogger logger)
    {
        // The parameter is not declared nullable, but a null value can still arrive from the
        // request and is reported as missing.
        if (svmDeploymentInfo is null)
        {
            logger.Info("Svm deployment info is not specified");
            throw new MandatoryParameterIsNotSpecifiedException(nameof(svmDeploymentInfo));
        }

        if (string.IsNullOrWhiteSpace(svmDeploymentInfo.DeploymentLocationType))
        {
            logger.Info("Svm deployment location type is not specified");
            throw new MandatoryParameterIsNotSpecifiedException(nameof(svmDeploymentInfo.DeploymentLocationType));
        }

        // The parsed location type is discarded here. The error message lists every string the
        // mapping accepts.
        if (!DtoToModelConverter.TryGetSvmDeploymentLocationType(svmDeploymentInfo.DeploymentLocationType, out _))
        {
            logger.Info("Svm deployment location type is invalid");
            throw new InvalidParameterFormatException(nameof(svmDeploymentInfo.DeploymentLocationType),
                $"{nameof(svmDeploymentInfo.DeploymentLocationType)} must be equal to one of this values: {string.Join(", ", DtoMappings.DtoToSvmDeploymentLocationType.GetAllStringValues())}");
        }

        // A null DeploymentTarget makes the conditional access yield null, which is reported as a
        // missing infrastructure id. This is why the next check can dereference DeploymentTarget
        // directly.
        if (string.IsNullOrWhiteSpace(svmDeploymentInfo.DeploymentTarget?.InfrastructureId))
        {
            logger.Info("Svm deployment infrastructure id is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("InfrastructureId");
        }

        if (string.IsNullOrWhiteSpace(svmDeploymentInfo.DeploymentTarget.DeploymentLocation?.Id))
        {
            logger.Info("Svm deployment location id is not specified");
            throw new MandatoryParameterIsNotSpecifiedException("Id");
        }
    }
    
    /// <summary>
    /// The primary count is checked before any per-network field. IsPrimary values of null and
    /// false both count as non-primary. For example, [true, null] passes, while [false, false] or
    /// [true, true] fail.
    /// </summary>
    protected static void ThrowIfInvalidCommonNetworkSettings(CommonNetworkSettingsDto[] networkSettings, DnsSettingsDto? dnsSettings, IComponentLogger logger)
    {
        if (networkSettings.Where(x => x.IsPrimary == true).Count() != 1)
        {
            logger.Info("Count of primary networks is not equal to 1");
            throw new InvalidParameterFormatException("Primary network", "Exactly one of the networks must be primary");
        }

        // This records whether any network is static, so that the DNS requirement can be applied
        // once after the loop.
        var isAnyStaticAddressing = false;
        foreach (var network in networkSettings)
        {
            if (string.IsNullOrWhiteSpace(network.NetworkId))
            {
                logger.Info("Mandatory svm network id is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(CommonNetworkSettingsDto.NetworkId));
            }

            // A null addressing type is reported as missing, while an unrecognised string is
            // reported as a format error.
            if (network.NetworkAddressingType is null)
            {
                logger.Info("Svm network addressing type is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(CommonNetworkSettingsDto.NetworkAddressingType));
            }

            if (!DtoToModelConverter.TryGetNetworkAddressingType(network.NetworkAddressingType, out var addressingType))
            {
                logger.Info("Svm network addressing type is invalid");
                throw new InvalidParameterFormatException("Network type", "Network addressing type must be equal to static or dynamic");
            }
            
            // Any type other than static, such as dynamic, skips the IP, mask and gateway checks.
            if (addressingType is not Virtualization3.Interfaces.Models.NetworkAddressingType.Static)
            {
                continue;
            }

            isAnyStaticAddressing = true;
            
            if (string.IsNullOrWhiteSpace(network.IpAddress))
            {
                logger.Info("Mandatory svm network IP address is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Network IP address");
            }

            if (!NetworkAddressChecker.IsIPv4(network.IpAddress))
            {
                logger.Info("Network IP address is invalid");
                throw new InvalidParameterFormatException("Network IP address", "Network IP address must be valid IsIPv4 address");
            }

            if (string.IsNullOrWhiteSpace(network.Mask))
            {
                logger.Info("Mandatory svm network mask is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Network mask");
            }

            if (!NetworkAddressChecker.IsIPv4(network.Mask))
            {
                logger.Info("Network mask is invalid");
                throw new InvalidParameterFormatException("Network mask gateway", "Network mask gateway must be valid IsIPv4 address");
            }

            if (string.IsNullOrWhiteSpace(network.Gateway))
            {
                logger.Info("Mandatory svm network gateway is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Network gateway");
            }

            if (!NetworkAddressChecker.IsIPv4(network.Gateway))
            {
                logger.Info("Network gateway is invalid");
                throw new InvalidParameterFormatException("Network gateway", "Network gateway must be valid IsIPv4 address");
            }
        }

        // Static addressing requires DNS settings; their contents were already checked by the
        // caller when present.
        if (isAnyStaticAddressing && dnsSettings is null)
        {
            logger.Info("DNS settings must be specified for static network addressing type");
            throw new MandatoryParameterIsNotSpecifiedException("DNS settings");
        }
    }
    
    /// <summary>
    /// The OpenStack variant checks ports nested in each network, not the networks themselves. The
    /// primary rule is applied after the loop across all ports of all networks. Per-port rules
    /// match the common variant, except that a static port may carry several IP addresses.
    /// </summary>
    protected static void ThrowIfInvalidOpenStackNetworkSettings(OpenStackNetworkSettingsDto[] networkSettings, DnsSettingsDto? dnsSettings, IComponentLogger logger)
    {
        var isAnyStaticAddressing = false;
        foreach (var network in networkSettings)
        {
            if (string.IsNullOrWhiteSpace(network.NetworkId))
            {
                logger.Info("Network id is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(network.NetworkId));
            }

            // A null Ports list throws here, which means the flattening in the primary-port count
            // below never meets a null list. An empty list passes this check.
            if (network.Ports is null)
            {
                logger.Info($"Ports for network {network.NetworkId} is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(network.NetworkId));
            }

            foreach (var port in network.Ports)
            {
                if (!DtoToModelConverter.TryGetNetworkAddressingType(port.NetworkAddressingTypeString, out var addressingType))
                {
                    logger.Info("Svm network addressing type is invalid");
                    throw new InvalidParameterFormatException("Network type", "Network addressing type must be equal to static or dynamic");
                }
                
                if (addressingType is not Virtualization3.Interfaces.Models.NetworkAddressingType.Static)
                {
                    continue;
                }

                isAnyStaticAddressing = true;
                
                // A static port needs at least one address; both a null and an empty list are
                // rejected.
                if (port.IpAddresses is null || !port.IpAddresses.Any())
                {
                    logger.Info("Mandatory svm network IP address is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException("Network IP address");
                }

                // Every address must be IPv4. The first one that fails throws, and any address
                // that passes moves on to the next.
                foreach (var ipAddress in port.IpAddresses)
                {
                    if (NetworkAddressChecker.IsIPv4(ipAddress))
                    {
                        continue;
                    }
                
                    logger.Info("Network IP address is invalid");
                    throw new InvalidParameterFormatException("Network IP address", "Network IP address must be valid IsIPv4 address");
                }

                if (string.IsNullOrWhiteSpace(port.Mask))
                {
                    logger.Info("Mandatory svm network mask is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException("Network mask");
                }

                if (!NetworkAddressChecker.IsIPv4(port.Mask))
                {
                    logger.Info("Network mask is invalid");
                    throw new InvalidParameterFormatException("Network mask", "Network mask must be valid IsIPv4 address");
                }

                if (string.IsNullOrWhiteSpace(port.Gateway))
                {
                    logger.Info("Mandatory svm network gateway is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException("Network gateway");
                }

                if (!NetworkAddressChecker.IsIPv4(port.Gateway))
                {
                    logger.Info("Network gateway is invalid");
                    throw new InvalidParameterFormatException("Network gateway", "Network gateway must be valid IsIPv4 address");
                }
            }
        }

        // Primary ports are counted across all networks. For example, network A with ports
        // [primary, non-primary] and network B with [non-primary] gives 1 and passes. If every
        // network has an empty Ports list the count is 0, and the check fails.
        if (networkSettings.SelectMany(x => x.Ports).Where(x => x.IsPrimary is true).Count() != 1)
        {
            logger.Info("Count of primary network ports is not equal to 1");
            throw new InvalidParameterFormatException("Primary network port", "Exactly one of the network ports must be primary");
        }

        if (isAnyStaticAddressing && dnsSettings is null)
        {
            logger.Info("DNS settings must be specified for static network addressing type");
            throw new MandatoryParameterIsNotSpecifiedException("DNS settings");
        }
    }
    
    /// <summary>
    /// The caller must already have confirmed valid base64. The text is decoded as UTF-8 and its
    /// issues are walked in the order PasswordValidator yields them. The first issue
    /// PasswordValidator.IsError flags throws. Other issues are logged as not recommended and do
    /// not stop validation, so warnings that come before an error are still logged.
    /// </summary>
    protected static void ThrowIfInvalidPassword(string base64Password, string accountName, IComponentLogger logger)
    {
        foreach (var issue in PasswordValidator.ValidatePassword(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Password))))
        {
            if (PasswordValidator.IsError(issue))
            {
                logger.Info($"{accountName} account password is not valid due to the following reason: {issue}");
                throw new InvalidParameterFormatException($"{accountName} account password", $"{accountName} account password is not a valid due to the following reason: {issue}");
            }

            logger.Info($"Specified {accountName} account password is not recommended to use due to the following reason: {issue}");
        }
    }
}
