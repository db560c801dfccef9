using System.Linq;
using System.Text.Json;
using Common.Exceptions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Dto.Image;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Daldario.Viis.Infrastructures.Dto.Settings;
using Daldario.Viis.Infrastructures.Dto.Settings.OpenStack;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Nsx;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmImages;
using Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using Daldario.Virtualization3.Interfaces.Models.Image;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Virtualization3.Interfaces.Models.Settings;
using Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;

namespace Daldario.Viis.Infrastructures.WebApi.Converters;

/// <summary>
/// Converter from DTO to model
/// </summary>
internal static class DtoToModelConverter
{
    #region Methods

    /// <summary>
    /// Convert to addition model
    /// </summary>
    /// <param name="dto">Infrastructure DTO</param>
    /// <param name="logger">Logger</param>
    /// <returns>Model</returns>
    public static CreateInfrastructureInfo ToAddModel(this InfrastructureDtoV1 dto, IComponentLogger logger)
    {
        Controllers.V1.Infrastructures.InfrastructuresControllerDtoValidator.ThrowIfInvalidInfrastructureDto(dto, logger);
        // The V1 add maps the single credential set to AdminAccount. The V1 update below maps the
        // same fields to AdminAccount and ReadonlyAccount.
        CreateInfrastructureInfo model = new CreateInfrastructureInfo
        {
            Type = dto.Type.ToInfrastructureType(),
            Address = ServiceAddress.Create(dto.Address),
        };
        // The V1 contract sends the password as given, without Base64 decoding. Domain is applied
        // only for OpenStack platforms.
        if (model.Type.IsOpenStackPlatform())
        {
            model.SpecificSettings = new OpenStackSpecificSettings { Protocol = dto.Protocol };
            model.AdminAccount = new() { Domain = dto.Domain, Name = dto.Username, Password = dto.Password };
        }
        else
        {
            model.AdminAccount = new() { Name = dto.Username, Password = dto.Password };
        }

        return model;
    }

    /// <summary>
    /// Convert to update model
    /// </summary>
    /// <param name="dto">Infrastructure DTO</param>
    /// <param name="logger">Logger</param>
    /// <returns>Model</returns>
    public static CreateInfrastructureInfo ToUpdateModel(this InfrastructureDtoV1 dto, IComponentLogger logger)
    {
        Controllers.V1.Infrastructures.InfrastructuresControllerDtoValidator.ThrowIfInvalidInfrastructureDto(dto, logger);
        // The V1 update stores the credentials as both AdminAccount and ReadonlyAccount. Otherwise
        // it builds the model the same way as the V1 add.
        CreateInfrastructureInfo model = new CreateInfrastructureInfo
        {
            Type = dto.Type.ToInfrastructureType(),
            Address = ServiceAddress.Create(dto.Address),
        };
        if (model.Type.IsOpenStackPlatform())
        {
            model.SpecificSettings = new OpenStackSpecificSettings { Protocol = dto.Protocol };
            model.AdminAccount = new() { Domain = dto.Domain, Name = dto.Username, Password = dto.Password };
            model.ReadonlyAccount = new() { Domain = dto.Domain, Name = dto.Username, Password = dto.Password };
        }
        else
        {
            model.AdminAccount = new() { Name = dto.Username, Password = dto.Password };
            model.ReadonlyAccount = new() { Name = dto.Username, Password = dto.Password };
        }

        return model;
    }

    /// <summary>
    /// Converts to NSX-T connection info DTO V1.
    /// </summary>
    /// <param name="model">NSX-T settings.</param>
    /// <returns>NSX-T connection info.</returns>
    public static NsxTConnectionInfoDto ToNsxTDtoV1(this NsxConnectionSettings model)
    {
        // The password is not copied, so the returned DTO carries only the address and user name.
        return new NsxTConnectionInfoDto
        {
            Address = model.Address,
            Username = model.Username,
        };
    }

    /// <summary>
    /// Convert a status enum to a string status
    /// </summary>
    /// <param name="status">The status</param>
    /// <returns>string status</returns>
    public static string ToDto(this NsxTTestConnectionStatus status)
    {
        // This is the reverse lookup from enum to its string. A status with no mapping entry
        // raises ArgumentOutOfRangeException and is never given a default string.
        if (!DtoMappings.DtoToNsxTTestConnectionStatusV1.TryGetStringValue(status, out string statusString))
        {
            throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown status");
        }

        return statusString;
    }

    /// <summary>
    /// Convert to Model to AddInfrastructureInfo
    /// </summary>
    /// <param name="dto">Infrastructure DTO</param>
    /// <param name="logger">Logger</param>
    /// <returns>Model</returns>
    public static CreateInfrastructureInfo ToAddModel(this InfrastructureDto dto, IComponentLogger logger)
    {
        // Add and update use different validators but share the same mapping in ToModel, so any
        // rule that differs between them must live in the validators.
        Controllers.V3.Infrastructures.InfrastructuresControllerDtoValidator.ThrowIfInvalidAddInfrastructureDto(dto, logger);

        return dto.ToModel();
    }

    /// <summary>
    /// Convert to Model to UpdateInfrastructureInfo
    /// </summary>
    /// <param name="dto">Infrastructure DTO</param>
    /// <param name="logger">Logger</param>
    /// <returns>Model</returns>
    public static CreateInfrastructureInfo ToUpdateModel(this InfrastructureDto dto, IComponentLogger logger)
    {
        Controllers.V3.Infrastructures.InfrastructuresControllerDtoValidator.ThrowIfInvalidUpdateInfrastructureDto(dto, logger);

        return dto.ToModel();
    }

    /// <summary>
    /// Convert to model.
    /// </summary>
    /// <param name="dtoString">Dto to convert.</param>
    /// <returns>Created <see cref="InfrastructureType"/>.</returns>
    public static InfrastructureType ToInfrastructureType(this string dtoString)
    {
        // From is used where input is expected to be valid already. Use the Try variant below when
        // an unknown value must not throw.
        return DtoMappings.DtoToInfrastructureType.From(dtoString);
    }

    /// <summary>
    /// Attempt to convert to model.
    /// </summary>
    /// <param name="dtoString">Dto to convert.</param>
    /// <param name="infrastructureType">When this method returns, contains the <see cref="InfrastructureType"/>
    /// equivalent to the value contained in the <paramref name="dtoString"/>,
    /// if the conversion succeeded, or null if the conversion failed.</param>
    /// <returns>A value indicating whether the conversion succeeded.</returns>
    public static bool TryGetInfrastructureType(this string dtoString, out InfrastructureType infrastructureType)
    {
        return DtoMappings.DtoToInfrastructureType.TryGetEnumValue(dtoString, out infrastructureType);
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">V3 Infrastructure DTO</param>
    /// <returns>Model</returns>
    /// <exception cref="Common.Exceptions.InvalidParameterFormatException">
    /// Thrown when management server address is specified with incorrect format.
    /// </exception>
    private static CreateInfrastructureInfo ToModel(this InfrastructureDto dto)
    {
        CreateInfrastructureInfo model = new CreateInfrastructureInfo
        {
            Type = dto.Type.ToInfrastructureType(),
            Address = ServiceAddress.Create(dto.Address),
        };

        bool isOpenStack = model.Type.IsOpenStackPlatform();
        if (isOpenStack)
        {
            // The specific-settings element is read only for OpenStack platforms. For other
            // platforms it is ignored and SpecificSettings stays unset.
            OpenStackSpecificSettingsDto specificSettingsDto = dto.SpecificSettingsElement.GetRawText()
                                                               .Deserialize<OpenStackSpecificSettingsDto>();
            model.SpecificSettings = new OpenStackSpecificSettings
            {
                Protocol = specificSettingsDto.Protocol,
                RegionId = specificSettingsDto.RegionId,
            };
        }

        // Both accounts are optional, so Accounts or either account may be null, and the matching
        // model account then stays null. Domain is copied only for OpenStack platforms.
        if (dto.Accounts?.AdminAccount != null)
        {
            model.AdminAccount = new InfrastructureAccount
            {
                Name = dto.Accounts.AdminAccount.Name,
                Password = DecodePassword(dto.Accounts.AdminAccount.PasswordBase64),
            };
            if (isOpenStack)
            {
                // Domain is set after construction so that it remains null for non-OpenStack
                // platforms even when the request supplies it.
                model.AdminAccount.Domain = dto.Accounts.AdminAccount.Domain;
            }
        }

        if (dto.Accounts?.ReadOnlyAccount != null)
        {
            model.ReadonlyAccount = new InfrastructureAccount
            {
                Name = dto.Accounts.ReadOnlyAccount.Name,
                Password = DecodePassword(dto.Accounts.ReadOnlyAccount.PasswordBase64),
            };
            if (isOpenStack)
            {
                model.ReadonlyAccount.Domain = dto.Accounts.ReadOnlyAccount.Domain;
            }
        }

        return model;
    }

    private static string DecodePassword(string base64Password)
    {
        // Shared by every password field here. A malformed Base64 input makes
        // Convert.FromBase64String throw FormatException, and null input throws
        // ArgumentNullException. The decoded bytes are read as UTF-8, so "YWJj" becomes "abc", and
        // an empty input gives an empty password.
        return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Password));
    }

    public static InventoryOutputType ToInventoryOutputType(this string outputTypeStr)
    {
        // A null or empty value means Default. Any other unknown value is rejected with the list
        // of accepted names.
        if (string.IsNullOrEmpty(outputTypeStr))
        {
            return InventoryOutputType.GeneralInfo;
        }

        if (!DtoMappings.DtoToInventoryOutputType.TryGetEnumValue(
                outputTypeStr, out InventoryOutputType outputType))
            throw new InvalidParameterFormatException(
                "outputType",
                $"Inventory object type must be one of the following types: " +
                $"{string.Join(", ", DtoMappings.DtoToInventoryOutputType.GetAllStringValues())}");

        return outputType;
    }

    /// <summary>
    ///  Convert request parameter objectTypesStr to inventory object types
    /// </summary>
    /// <param name="objectTypesStr">Inventory object type string</param>
    /// <param name="infrastructureType">Infrastructure type</param>
    /// <returns>Inventory object types</returns>
    public static Dto.Inventory.InventoryObjectType[] ToInventoryObjectTypes(
        this string objectTypesStr,
        InfrastructureType infrastructureType)
    {
        // A null or empty value falls back to a per-platform default: domains and projects for
        // OpenStack platforms, and hosts for every other platform.
        if (string.IsNullOrEmpty(objectTypesStr))
        {
            return infrastructureType.IsOpenStackPlatform()
                ? new[] { Dto.Inventory.InventoryObjectType.OpenstackDomain, Dto.Inventory.InventoryObjectType.OpenstackProject }
                : new[] { Dto.Inventory.InventoryObjectType.Host };
        }

        List<Dto.Inventory.InventoryObjectType> result = new();
        // Space, '+' and '|' are all accepted as separators, so "Image+Flavor" and "Image Flavor"
        // give the same two types. Consecutive separators produce empty entries, and each entry
        // goes through the lookup below. Duplicates are kept as given.
        string[] objectTypes = objectTypesStr.Split(new[] { ' ', '+', '|' });
        foreach (string objectType in objectTypes)
        {
            if (objectType.TryGetInventoryObjectType(out Dto.Inventory.InventoryObjectType returnedObjectType))
            {
                result.Add(returnedObjectType);
            }
            else
            {
                // The first unrecognised entry aborts the whole conversion, so a partial list is
                // never returned.
                throw new Virtualization3.Interfaces.Exceptions.InventoryObjectTypeNotFoundException(objectType);
            }
        }

        return result.ToArray();
    }

    /// <summary>
    /// Attempt to convert dto object type to <see cref="Dto.Inventory.InventoryObjectType"/>.
    /// </summary>
    /// <param name="dtoString">Dto string.</param>
    /// <param name="returnedInventoryObjectType"> When this method returns, contains the <see cref="Dto.Inventory.InventoryObjectType"/>
    /// equivalent to the value contained in the <paramref name="dtoString"/>,
    /// if the conversion succeeded, or null if the conversion failed.</param>
    /// <returns>A value indicating whether the conversion succeeded.</returns>
    public static bool TryGetInventoryObjectType(
        this string dtoString,
        out Dto.Inventory.InventoryObjectType returnedInventoryObjectType)
    {
        return DtoMappings.DtoToInventoryObjectType.TryGetEnumValue(
            dtoString,
            out returnedInventoryObjectType);
    }

    public static NsxConnectionSettings ToModel(this NsxConnectionInfoDto dto, IComponentLogger logger)
    {
        // Validation runs before any field is read, so the mapping below can assume the type
        // string is known. The password is passed through without Base64 decoding.
        NsxDtoValidator.ThrowIfInvalidNsxSettings(dto, logger);

        return new NsxConnectionSettings
        {
            Type = dto.Type.ToNsxType(),
            Address = dto.Address,
            Username = dto.Username,
            Password = dto.Password,
        };
    }

    /// <summary>
    /// Converting to <see cref="NsxType"/>.
    /// </summary>
    /// <param name="dtoString">String to convert.</param>
    public static NsxType ToNsxType(this string dtoString)
    {
        return DtoMappings.DtoToNsxType.From(dtoString);
    }

    /// <summary>
    /// Converts to model
    /// </summary>
    /// <param name="dto">DTO.</param>
    /// <param name="logger">Logger.</param>
    public static RegisterSvmImageRequest ToModel(this RegisterSvmImageRequestDto dto, IComponentLogger logger)
    {
        SvmImagesControllerDtoValidator.ThrowIfInvalidRegisterSvmImageRequestDto(dto, logger);

        return new RegisterSvmImageRequest
        {
            ManifestUrl = dto.ManifestUrl,
            RegisterForHypervisors = dto.RegisterForHypervisors.Select(x => x.ToModel()).ToArray(),
        };
    }

    /// <summary>
    /// Converts to model
    /// </summary>
    /// <param name="dto">DTO.</param>
    public static SvmImageRegisterForHypervisorInfo ToModel(this SvmImageRegisterForHypervisorDto dto)
    {
        return new SvmImageRegisterForHypervisorInfo
        {
            Type = dto.Type.ToInfrastructureType(),
        };
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">SVM scenario DTO</param>
    /// <param name="logger">ILogger</param>
    /// <returns>Model</returns>
    public static SvmScenario ToConfigScenarioModel(this SvmScenarioDto dto, IComponentLogger logger)
    {
        SvmConfigScenarioControllerDtoValidator.ThrowIfInvalidSvmConfigScenario(dto, logger);

        int parallelDeployments = 0;
        // A missing ParallelDeployments defaults to 1, meaning one deployment at a time. An
        // explicit value is passed through unchanged.
        if (dto.ParallelDeployments == null)
        {
            parallelDeployments = 1;
        }
        else
        {
            parallelDeployments = dto.ParallelDeployments.Value;
        }

        return new SvmScenario
        {
            ParallelDeployments = parallelDeployments,
            SvmConfigs = dto.SvmConfigs.Select(svmConfig => svmConfig.ToConfigScenarioModel(logger)).ToArray(),
        };
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">DTO SVM scenario config</param>
    /// <param name="logger">IComponentLogger logger</param>
    /// <returns>Model</returns>
    public static SvmConfig ToConfigScenarioModel(this SvmConfigDto dto, IComponentLogger logger)
    {
        return new SvmConfig
        {
            SvmSettings = dto.SvmSettings.ToConfigScenarioModel(),
            DeploymentInfo = dto.DeploymentInfo.ToConfigScenarioModel(dto, logger),
        };
    }

    /// <summary>
    /// Convert a request DTO SVM settings for SVM config scenario to a model
    /// </summary>
    /// <param name="dto">The DTO SVM settings</param>
    /// <returns>SVMSettings</returns>
    public static SvmSettings ToConfigScenarioModel(this SvmSettingsDto dto)
    {
        // In config, the nested settings are optional and stay null when omitted. The SVM password
        // is always decoded, so it must be valid Base64.
        return new SvmSettings
        {
            Password = DecodePassword(dto.Password),
            KscSettings = dto.KscSettings?.ToConfigScenarioModel(),
            SvmAccountsSettings = dto.SvmAccountsSettings?.ToConfigScenarioModel(),
            DnsSettings = dto.DnsSettings?.ToConfigScenarioModel(),
        };
    }

    /// <summary>
    /// Convert DTO KSC settings to a model
    /// </summary>
    /// <param name="dto">DTO KSC settings</param>
    /// <returns>KSCSettings</returns>
    public static KscSettings ToConfigScenarioModel(this KscSettingsDto dto)
    {
        // Port and SslPort must have values at this point, because .Value on an empty nullable
        // throws InvalidOperationException. ServicePort.Create and
        // SecurityCenterHostAddress.Create apply their own format rules.
        return new KscSettings
        {
            Address = SecurityCenterHostAddress.Create(dto.Address),
            Port = ServicePort.Create(dto.Port.Value),
            SslPort = ServicePort.Create(dto.SslPort.Value),
            Language = dto.Language,
        };
    }

    /// <summary>
    /// Convert a DTO SVM accounts settings to a model
    /// </summary>
    /// <param name="dto">DTO account settings</param>
    /// <returns>SVMAccountsSettings</returns>
    public static SvmAccountsSettings ToConfigScenarioModel(this SvmAccountsSettingsDto dto)
    {
        return new SvmAccountsSettings
        {
            RootAccount = dto.RootAccount?.ToConfigScenarioModel(),
            KLConfigAccount = dto.KLConfigAccount?.ToConfigScenarioModel(),
        };
    }

    /// <summary>
    /// Convert the request DTO root account settings to a model
    /// </summary>
    /// <param name="dto">The DTO root account settings</param>
    /// <returns>RootAccountSettings</returns>
    public static RootAccountSettings ToConfigScenarioModel(this RootAccountSettingsDto dto)
    {
        var result = new RootAccountSettings
        {
            AllowSshAccess = dto.AllowSshAccess,
        };
        // A null, empty or whitespace password leaves Password unset, so a config request can
        // change the SSH access flag alone. The deploy variant always decodes the password.
        if (!string.IsNullOrWhiteSpace(dto.Password))
        {
            result.Password = DecodePassword(dto.Password);
        }

        return result;
    }

    /// <summary>
    /// Converts a request DTO KLConfig account settings to a model
    /// </summary>
    /// <param name="dto">The DTO KLConfig account settings</param>
    /// <returns>KLConfigAccountSettings</returns>
    public static KLConfigAccountSettings ToConfigScenarioModel(this KLConfigAccountSettingsDto dto)
    {
        return new KLConfigAccountSettings() { Password = DecodePassword(dto.Password) };
    }

    #region DNS

    /// <summary>
    /// Convert a DTO DNS settings to a model
    /// </summary>
    /// <param name="dto">The DTO DNS settings</param>
    /// <returns>DNSSettings</returns>
    public static DnsSettings ToConfigScenarioModel(this DnsSettingsDto dto)
    {
        return new DnsSettings
        {
            Main = dto.Main,
            Alternative = dto.Alternative,
        };
    }

    #endregion

    /// <summary>
    /// Convert a request DTO SVM deployment information to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment information</param>
    /// <param name="svmConfig">The SVM configuration</param>
    /// <param name="logger">Instance of <see cref="IComponentLogger"/></param>
    /// <returns>SVMDeploymentInfo</returns>
    public static SvmDeploymentInfo ToConfigScenarioModel(
        this SvmDeploymentInfoDto dto,
        SvmConfigDto svmConfig,
        IComponentLogger logger)
    {
        SvmDeploymentInfo model = new()
        {
            DeploymentLocationType = dto.DeploymentLocationType.ToSvmDeploymentLocationType(),
            DeploymentTarget = dto.DeploymentTarget.ToConfigScenarioModel(),
        };

        // In the config scenario, settings are optional. A missing property (Undefined) or an
        // explicit JSON null leaves model.Settings unset instead of failing. Any other value must
        // deserialize for the location type.
        if (dto.SettingsElement.ValueKind != JsonValueKind.Undefined &&
            dto.SettingsElement.ValueKind != JsonValueKind.Null)
        {
            switch (model.DeploymentLocationType)
            {
                case SvmDeploymentLocationType.OpenStackProject:
                    {
                        OpenStackDeploymentSettingsDto o;
                        try
                        {
                            // This is the same parse, wrap and validate sequence as in deploy, but
                            // it uses the config validator, whose rules for the same DTO type can
                            // differ.
                            o = dto.SettingsElement.GetRawText().Deserialize<OpenStackDeploymentSettingsDto>();
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidParameterFormatException(
                                "Openstack configuration settings",
                                "Failed to deserialize json element for OpenStack configuration settings",
                                ex);
                        }

                        SvmConfigScenarioControllerDtoValidator.ValidateOpenStackConfigSettings(
                            svmConfig,
                            o,
                            logger);
                        model.Settings = o.ToConfigScenarioModel();
                        break;
                    }

                case SvmDeploymentLocationType.Host:
                    {
                        CommonDeploymentSettingsDto o;
                        try
                        {
                            o = dto.SettingsElement.GetRawText().Deserialize<CommonDeploymentSettingsDto>();
                        }
                        catch (Exception ex)
                        {
                            throw new InvalidParameterFormatException(
                                "Configuration settings",
                                "Failed to deserialize json element for configuration settings",
                                ex);
                        }

                        SvmConfigScenarioControllerDtoValidator.ValidateCommonConfigSettings(svmConfig, o, logger);
                        model.Settings = o.ToConfigScenarioModel();
                        break;
                    }

                default:
                    // Only Hypervisor and Controller carry settings. Any other location type is
                    // rejected here, and only when a settings element is present.
                    throw new ArgumentOutOfRangeException(nameof(model.DeploymentLocationType));
            }
        }

        return model;
    }

    /// <summary>
    /// Convert a request DTO SVM deployment target to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment target</param>
    /// <returns>SVMDeploymentTarget</returns>
    public static SvmDeploymentTarget ToConfigScenarioModel(this SvmDeploymentTargetDto dto)
    {
        return new SvmDeploymentTarget
        {
            InfrastructureId = dto.InfrastructureId,
            SvmId = dto.SvmId,
            DeploymentLocation = dto.DeploymentLocation.ToConfigScenarioModel(),
        };
    }

    /// <summary>
    /// Convert a request DTO SVM deployment location to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment location</param>
    /// <returns>SVMDeploymentLocation.</returns>
    public static SvmDeploymentLocation ToConfigScenarioModel(this SvmDeploymentLocationDto dto)
    {
        return new SvmDeploymentLocation
        {
            Id = dto.Id,
        };
    }

    /// <summary>
    /// Converts a request DTO OpenStack deployment settings to a model
    /// </summary>
    /// <param name="dto">The DTO OpenStack deployment settings</param>
    /// <returns>OpenStackDeploymentSettings</returns>
    public static OpenStackDeploymentSettings ToConfigScenarioModel(this OpenStackDeploymentSettingsDto dto)
    {
        // NetworkSettings is optional in config and stays null when omitted. In deploy it is
        // required.
        return new OpenStackDeploymentSettings
        {
            NetworkSettings = dto.NetworkSettings?.Select(x => x.ToConfigScenarioModel()).ToArray(),
        };
    }

    /// <summary>
    /// Converts from a request DTO OpenStack network settings to a model.
    /// </summary>
    /// <param name="dto">The info object</param>
    /// <returns>OpenStackNetworkSettings</returns>
    public static OpenStackNetworkSettings ToConfigScenarioModel(this OpenStackNetworkSettingsDto dto)
    {
        OpenStackNetworkSettings model = new()
        {
            NetworkId = dto.NetworkId,
            Ports = dto.Ports.Select(x => x.ToConfigScenarioModel()).ToArray(),
        };

        return model;
    }

    /// <summary>
    /// Converts from a request DTO OpenStack network port settings to a model
    /// </summary>
    /// <param name="dto">The info object</param>
    /// <returns>OpenStackNetworkPortSettings</returns>
    public static OpenStackNetworkPortSettings ToConfigScenarioModel(this OpenStackNetworkPortSettingsDto dto)
    {
        OpenStackNetworkPortSettings model = new()
        {
            IsPrimary = dto.IsPrimary == true,
            NetworkAddressingType = dto.NetworkAddressingTypeString.ToNetworkAddressingType(),
            IpAddresses = dto.IpAddresses,
            Mask = dto.Mask,
            Gateway = dto.Gateway,
            VlanId = dto.VlanId,
            PortSecurityEnabled = dto.PortSecurityEnabled,
            SecurityGroupIds = dto.SecurityGroupIds,
        };

        return model;
    }

    /// <summary>
    /// Converts from a request DTO common deployment settings to model.
    /// </summary>
    /// <param name="dto">The DTO common deployment settings</param>
    /// <returns>CommonDeploymentSettings</returns>
    public static CommonDeploymentSettings ToConfigScenarioModel(this CommonDeploymentSettingsDto dto)
    {
        CommonDeploymentSettings model = new()
        {
            NetworkSettings = dto.NetworkSettings?.Select(x => x.ToConfigScenarioModel()).ToArray(),
        };

        return model;
    }

    /// <summary>
    /// Converts from a request DTO common network settings to a model
    /// </summary>
    /// <param name="dto">The info object</param>
    /// <returns>CommonNetworkSettings</returns>
    public static CommonNetworkSettings ToConfigScenarioModel(this CommonNetworkSettingsDto dto)
    {
        return new CommonNetworkSettings
        {
            NetworkId = dto.NetworkId,
            IsPrimary = dto.IsPrimary == true,
            NetworkAddressingType = dto.NetworkAddressingType.ToNetworkAddressingType(),
            Gateway = dto.Gateway,
            IpAddress = dto.IpAddress,
            Mask = dto.Mask,
            VlanId = dto.VlanId,
        };
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">SVM scenario DTO</param>
    /// <param name="logger">ILogger</param>
    /// <returns>Model</returns>
    public static SvmScenario ToDeleteScenarioModel(this SvmScenarioDto dto, IComponentLogger logger)
    {
        SvmDeleteScenarioControllerDtoValidator.ThrowIfInvalidSvmDeleteScenario(dto, logger);

        int parallelDeployments = 0;
        // Same default as the config scenario: null means 1.
        if (dto.ParallelDeployments == null)
        {
            parallelDeployments = 1;
        }
        else
        {
            parallelDeployments = dto.ParallelDeployments.Value;
        }

        return new SvmScenario
        {
            ParallelDeployments = parallelDeployments,
            SvmConfigs = dto.SvmConfigs.Select(svmConfig => svmConfig.ToDeleteScenarioModel(logger)).ToArray(),
        };
    }

    /// <summary>
    /// Convert a request DTO SVM config scenario to a model
    /// </summary>
    /// <param name="dto">The DTO SVM config scenario.</param>
    /// <param name="logger">Instance of <see cref="IComponentLogger"/></param>
    /// <returns>SVMConfig.</returns>
    public static SvmConfig ToDeleteScenarioModel(this SvmConfigDto dto, IComponentLogger logger)
    {
        // Delete needs only the target, so SvmSettings stays null and no passwords are decoded.
        return new SvmConfig
        {
            DeploymentInfo = dto.DeploymentInfo.ToDeleteScenarioModel(logger),
        };
    }

    /// <summary>
    /// Converts a request DTO SVM deployment configuration to a model.
    /// </summary>
    /// <param name="dto">The DTO SVM deployment configuration</param>
    /// <param name="logger">Instance of <see cref="IComponentLogger"/></param>
    /// <returns>SVMDeploymentInfo.</returns>
    public static SvmDeploymentInfo ToDeleteScenarioModel(this SvmDeploymentInfoDto dto, IComponentLogger logger)
    {
        // No settings element is read for delete, so any settings in the request are ignored.
        return new SvmDeploymentInfo
        {
            DeploymentLocationType = dto.DeploymentLocationType.ToSvmDeploymentLocationType(),
            DeploymentTarget = dto.DeploymentTarget.ToDeleteScenarioModel(),
        };
    }

    /// <summary>
    /// Converts a request DTO SVM deployment target to a model.
    /// </summary>
    /// <param name="dto">The DTO SVM deployment target</param>
    /// <returns>SVMDeploymentTarget</returns>
    public static SvmDeploymentTarget ToDeleteScenarioModel(this SvmDeploymentTargetDto dto)
    {
        return new SvmDeploymentTarget
        {
            InfrastructureId = dto.InfrastructureId,
            SvmId = dto.SvmId,
            DeploymentLocation = dto.DeploymentLocation.ToDeleteScenarioModel(),
        };
    }

    /// <summary>
    /// Converts a request DTO SVM deployment location to a model.
    /// </summary>
    /// <param name="dto">The DTO SVM deployment location</param>
    /// <returns>SVMDeploymentLocation</returns>
    public static SvmDeploymentLocation ToDeleteScenarioModel(this SvmDeploymentLocationDto dto)
    {
        return new SvmDeploymentLocation()
        {
            Id = dto.Id,
        };
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">SVM scenario DTO</param>
    /// <param name="logger">ILogger</param>
    /// <returns>Model</returns>
    public static SvmScenario ToDeployScenarioModel(this SvmScenarioDto dto, IComponentLogger logger)
    {
        SvmDeployScenarioControllerDtoValidator.ThrowIfInvalidSvmDeployScenario(dto, logger);

        int parallelDeployments = 0;
        // Same default as the other scenarios: null means 1.
        if (dto.ParallelDeployments == null)
        {
            parallelDeployments = 1;
        }
        else
        {
            parallelDeployments = dto.ParallelDeployments.Value;
        }

        return new SvmScenario
        {
            ParallelDeployments = parallelDeployments,
            SvmImage = dto.SvmImage.ToModel(),
            SvmConfigs = dto.SvmConfigs.Select(svmConfig => svmConfig.ToDeployScenarioModel(logger)).ToArray(),
        };
    }

    /// <summary>
    /// Convert to model
    /// </summary>
    /// <param name="dto">DTO SVM scenario config</param>
    /// <param name="logger">IComponentLogger logger</param>
    /// <returns>Model</returns>
    public static SvmConfig ToDeployScenarioModel(this SvmConfigDto dto, IComponentLogger logger)
    {
        return new SvmConfig
        {
            SvmSettings = dto.SvmSettings.ToDeployScenarioModel(),
            DeploymentInfo = dto.DeploymentInfo.ToDeployScenarioModel(dto, logger),
        };
    }

    /// <summary>
    /// Convert request DTO SVM settings to model.
    /// </summary>
    /// <param name="dto">The DTO SVM settings</param>
    /// <returns>SVMSettings, </returns>
    public static SvmSettings ToDeployScenarioModel(this SvmSettingsDto dto)
    {
        // Deploy requires KscSettings and SvmAccountsSettings and dereferences them directly. Only
        // DNS is optional.
        return new SvmSettings
        {
            Name = dto.Name,
            KscSettings = dto.KscSettings.ToDeployScenarioModel(),
            SvmAccountsSettings = dto.SvmAccountsSettings.ToDeployScenarioModel(),
            DnsSettings = dto.DnsSettings?.ToDeployScenarioModel(),
        };
    }

    /// <summary>
    /// Converts a request DTO KSC settings to model
    /// </summary>
    /// <param name="dto">The DTO KSC settings.</param>
    /// <returns>KSCSettings</returns>
    public static KscSettings ToDeployScenarioModel(this KscSettingsDto dto)
    {
        // Same preconditions as the config variant: Port and SslPort must be present.
        return new KscSettings
        {
            Address = SecurityCenterHostAddress.Create(dto.Address),
            Port = ServicePort.Create(dto.Port.Value),
            SslPort = ServicePort.Create(dto.SslPort.Value),
            Language = dto.Language,
        };
    }

    /// <summary>
    /// Convert a request DTO SVM accounts settings to model
    /// </summary>
    /// <param name="dto">DTO account settings</param>
    /// <returns>SVMAccountsSettings</returns>
    public static SvmAccountsSettings ToDeployScenarioModel(this SvmAccountsSettingsDto dto)
    {
        // Both accounts are required for deploy, and each password must be valid Base64.
        return new SvmAccountsSettings
        {
            RootAccount = dto.RootAccount.ToDeployScenarioModel(),
            KLConfigAccount = dto.KLConfigAccount.ToDeployScenarioModel(),
        };
    }

    /// <summary>
    /// Convert request DTO root account settings to model
    /// </summary>
    /// <param name="dto">The DTO root account settings</param>
    /// <returns>RootAccountSettings</returns>
    public static RootAccountSettings ToDeployScenarioModel(this RootAccountSettingsDto dto)
    {
        return new RootAccountSettings
        {
            AllowSshAccess = dto.AllowSshAccess,
            Password = DecodePassword(dto.Password),
        };
    }

    /// <summary>
    /// Converts a request DTO KLConfig account settings to a model
    /// </summary>
    /// <param name="dto">The DTO KLConfig account settings</param>
    /// <returns>KLConfigAccountSettings</returns>
    public static KLConfigAccountSettings ToDeployScenarioModel(this KLConfigAccountSettingsDto dto)
    {
        return new KLConfigAccountSettings()
        {
            Password = DecodePassword(dto.Password),
        };
    }

    /// <summary>
    /// Converts from a request DTO DNS settings to a model
    /// </summary>
    /// <param name="dto">The DTO DNS settings</param>
    /// <returns>DNSSettings</returns>
    public static DnsSettings ToDeployScenarioModel(this DnsSettingsDto dto)
    {
        return new DnsSettings
        {
            Main = dto.Main,
            Alternative = dto.Alternative,
        };
    }

    /// <summary>
    /// Convert a request DTO SVM deployment information to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment information</param>
    /// <param name="svmConfig">The SVM configuration</param>
    /// <param name="logger">Instance of <see cref="IComponentLogger"/></param>
    /// <returns>SVMDeploymentInfo</returns>
    public static SvmDeploymentInfo ToDeployScenarioModel(
        this SvmDeploymentInfoDto dto,
        SvmConfigDto svmConfig,
        IComponentLogger logger)
    {
        SvmDeploymentInfo model = new()
        {
            DeploymentLocationType = dto.DeploymentLocationType.ToSvmDeploymentLocationType(),
            DeploymentTarget = dto.DeploymentTarget.ToDeployScenarioModel(),
        };

        // Unlike the config scenario, deploy always deserializes the settings, so the request must
        // carry a settings element that matches the location type.
        switch (model.DeploymentLocationType)
        {
            case SvmDeploymentLocationType.OpenStackProject:
                {
                    OpenStackDeploymentSettingsDto o;
                    try
                    {
                        // Any deserialization failure is rethrown as
                        // InvalidParameterFormatException with the original as the inner
                        // exception. The caller then sees a parameter-format error rather than a
                        // raw JSON exception.
                        o = dto.SettingsElement.GetRawText().Deserialize<OpenStackDeploymentSettingsDto>();
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidParameterFormatException(
                            "OpenStack deployment settings",
                            "Failed to deserialize json element for OpenStack deployment settings",
                            ex);
                    }

                    // Validation runs on the deserialized settings together with the whole SVM
                    // config, because these settings could not be checked before the raw element
                    // was parsed.
                    SvmDeployScenarioControllerDtoValidator.ValidateOpenStackDeploySettings(svmConfig, o, logger);
                    model.Settings = o.ToDeployScenarioModel();
                    break;
                }

            case SvmDeploymentLocationType.Host:
                {
                    CommonDeploymentSettingsDto o;
                    try
                    {
                        o = dto.SettingsElement.GetRawText().Deserialize<CommonDeploymentSettingsDto>();
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidParameterFormatException(
                            "Deployment settings",
                            "Failed to deserialize json element for deployment settings",
                            ex);
                    }

                    SvmDeployScenarioControllerDtoValidator.ValidateCommonDeploySettings(svmConfig, o, logger);
                    model.Settings = o.ToDeployScenarioModel();
                    break;
                }

            default:
                // Every location type except Hypervisor and Controller fails, because deploy
                // always needs settings.
                throw new ArgumentOutOfRangeException(nameof(model.DeploymentLocationType));
        }

        return model;
    }

    /// <summary>
    /// Convert a request DTO SVM deployment target to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment target</param>
    /// <returns>SVMDeploymentTarget</returns>
    public static SvmDeploymentTarget ToDeployScenarioModel(this SvmDeploymentTargetDto dto)
    {
        // The deploy target does not copy SvmId, unlike the config and delete targets.
        return new SvmDeploymentTarget
        {
            InfrastructureId = dto.InfrastructureId,
            DeploymentLocation = dto.DeploymentLocation.ToDeployScenarioModel(),
        };
    }

    /// <summary>
    /// Convert a request DTO SVM deployment location to a model
    /// </summary>
    /// <param name="dto">The DTO SVM deployment location</param>
    /// <returns>SVMDeploymentLocation</returns>
    public static SvmDeploymentLocation ToDeployScenarioModel(this SvmDeploymentLocationDto dto)
    {
        return new SvmDeploymentLocation
        {
            Id = dto.Id,
        };
    }

    /// <summary>
    /// Convert a request DTO OpenStack deployment settings to a model
    /// </summary>
    /// <param name="dto">The DTO OpenStack deployment settings</param>
    /// <returns>OpenStackDeploymentSettings</returns>
    public static OpenStackDeploymentSettings ToDeployScenarioModel(this OpenStackDeploymentSettingsDto dto)
    {
        return new OpenStackDeploymentSettings()
        {
            FlavorId = dto.FlavorId,
            VolumeTypeId = dto.VolumeTypeId,
            AvailabilityZoneName = dto.AvailabilityZoneName,
            ServerGroupId = dto.ServerGroupId,
            NetworkSettings = dto.NetworkSettings.Select(x => x.ToDeployScenarioModel()).ToArray(),
        };
    }

    /// <summary>
    /// Convert a request DTO OpenStack network settings to a model
    /// </summary>
    /// <param name="dto">The DTO OpenStack network settings</param>
    /// <returns>OpenStackNetworkSettings</returns>
    public static OpenStackNetworkSettings ToDeployScenarioModel(this OpenStackNetworkSettingsDto dto)
    {
        return new OpenStackNetworkSettings
        {
            NetworkId = dto.NetworkId,
            Ports = dto.Ports.Select(x => x.ToDeployScenarioModel()).ToArray(),
        };
    }

    /// <summary>
    /// Convert a request DTO OpenStack network port settings to a model
    /// </summary>
    /// <param name="dto">The DTO OpenStack network port settings</param>
    /// <returns>OpenStackNetworkPortSettings</returns>
    public static OpenStackNetworkPortSettings ToDeployScenarioModel(this OpenStackNetworkPortSettingsDto dto)
    {
        OpenStackNetworkPortSettings model = new()
        {
            IsPrimary = dto.IsPrimary == true,
            NetworkAddressingType = dto.NetworkAddressingTypeString.ToNetworkAddressingType(),
            IpAddresses = dto.IpAddresses,
            Mask = dto.Mask,
            Gateway = dto.Gateway,
            VlanId = dto.VlanId,
            PortSecurityEnabled = dto.PortSecurityEnabled,
            SecurityGroupIds = dto.SecurityGroupIds,
        };

        return model;
    }

    /// <summary>
    /// Convert a request DTO common deployment settings to a model
    /// </summary>
    /// <param name="dto">The DTO common deployment settings</param>
    /// <returns>CommonDeploymentSettings</returns>
    public static CommonDeploymentSettings ToDeployScenarioModel(this CommonDeploymentSettingsDto dto)
    {
        return new CommonDeploymentSettings
        {
            StorageId = dto.StorageId,
            NetworkSettings = dto.NetworkSettings.Select(x => x.ToDeployScenarioModel()).ToArray(),
        };
    }

    /// <summary>
    /// Convert a request DTO common network settings to a model
    /// </summary>
    /// <param name="dto">The DTO common network settings</param>
    /// <returns>CommonNetworkSettings</returns>
    public static CommonNetworkSettings ToDeployScenarioModel(this CommonNetworkSettingsDto dto)
    {
        CommonNetworkSettings model = new()
        {
            NetworkId = dto.NetworkId,
            IsPrimary = dto.IsPrimary == true,
            NetworkAddressingType = dto.NetworkAddressingType.ToNetworkAddressingType(),
            Gateway = dto.Gateway,
            IpAddress = dto.IpAddress,
            Mask = dto.Mask,
            VlanId = dto.VlanId,
        };

        return model;
    }

    /// <summary>
    /// Converts <see cref="string"/> to <see cref="SvmDeploymentLocationType"/>.
    /// </summary>
    /// <param name="dto">Dto to convert.</param>
    public static SvmDeploymentLocationType ToSvmDeploymentLocationType(this string dto)
    {
        // This strict lookup is used after validation. Its Try counterpart follows.
        return DtoMappings.DtoToSvmDeploymentLocationType.From(dto);
    }

    /// <summary>
    /// Attempts to convert <see cref="string"/> to <see cref="SvmDeploymentLocationType"/>.
    /// </summary>
    /// <param name="dto">Dto to convert.</param>
    /// <param name="svmDeploymentLocationType">When this method returns, contains <see cref="string"/>
    /// converted to <see cref="SvmDeploymentLocationType"/> if operation finished successfully.
    /// Otherwise equal to null.</param>
    /// <returns>Result of the operation.</returns>
    public static bool TryGetSvmDeploymentLocationType(
        this string dto, out SvmDeploymentLocationType svmDeploymentLocationType)
    {
        return DtoMappings.DtoToSvmDeploymentLocationType.TryGetEnumValue(
            dto,
            out svmDeploymentLocationType);
    }

    /// <summary>
    /// Converts to model <see cref="Virtualization3.Interfaces.Models.NetworkAddressingType"/>.
    /// </summary>
    /// <param name="dto">Dto to convert.</param>
    public static Virtualization3.Interfaces.Models.NetworkAddressingType ToNetworkAddressingType(this string dto)
    {
        // This strict lookup is used by both the config and deploy port and network mappings.
        return DtoMappings.DtoToNetworkAddressingType.From(dto);
    }

    /// <summary>
    /// Attempts to convert to model <see cref="Virtualization3.Interfaces.Models.NetworkAddressingType"/>.
    /// </summary>
    /// <param name="dto">Dto to convert.</param>
    /// <param name="networkAddressingType">When this method returns, contains <see cref="string"/>
    /// converted to <see cref="Virtualization3.Interfaces.Models.NetworkAddressingType"/> if operation finished successfully.
    /// Otherwise equal to null.</param>
    /// <returns>Result of the operation.</returns>
    public static bool TryGetNetworkAddressingType(
        this string dto,
        out Virtualization3.Interfaces.Models.NetworkAddressingType networkAddressingType)
    {
        return DtoMappings.DtoToNetworkAddressingType.TryGetEnumValue(dto, out networkAddressingType);
    }

    /// <summary>
    /// Converts <see cref="Dto.SvmScenarioImageDto"/> to <see cref="SvmScenarioImageInfo"/>.
    /// </summary>
    /// <param name="dto">DTO.</param>
    /// <returns>Model.</returns>
    public static SvmScenarioImageInfo ToModel(this Dto.SvmScenarioImageDto dto)
    {
        return new SvmScenarioImageInfo
        {
            SvmImageId = dto.SvmImageId,
            SkipCheckIntegrity = dto.SkipCheckIntegrity == true,
            Localization = dto.Localization,
        };
    }

    /// <summary>
    /// Convert to threat model
    /// </summary>
    /// <param name="threat">threat</param>
    /// <returns>Model.</returns>
    public static Threat ToModel(this ThreatDto threat)
    {
        // FromUnixTimeSeconds throws ArgumentOutOfRangeException for seconds outside the range
        // DateTimeOffset can hold. The result has a zero offset, so .DateTime below holds UTC
        // wall-clock time with Kind Unspecified. For example, 86400 gives one day after the Unix
        // epoch.
        DateTimeOffset timestampOffset = DateTimeOffset.FromUnixTimeSeconds(threat.Timestamp);

        return new Threat
        {
            Type = threat.Type.ToThreatTypeModel(),
            Timestamp = timestampOffset.DateTime,
        };
    }

    /// <summary>
    /// Convert to threat model
    /// </summary>
    /// <param name="threatType">threat Type</param>
    /// <returns>Type enum.</returns>
    public static ThreatType ToThreatTypeModel(this string threatType)
    {
        // Unknown threat types are rejected rather than mapped to a default value.
        if (!DtoMappings.DtoThreatTypeMapper.TryGetEnumValue(threatType, out ThreatType threatTypeEnum))
        {
            throw new ArgumentOutOfRangeException(nameof(threatType), threatType, "Unknown threat type");
        }

        return threatTypeEnum;
    }

    #endregion
}
