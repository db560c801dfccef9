/*
 * Validates infrastructure DTOs for the V3 add and update requests and throws on the first rule
 * that fails, logging the reason at info level first. Both public entry points run the same chain:
 * address, then type, then type-specific settings, then accounts. The type parsed by ValidateType
 * is passed on, so the settings and account checks can depend on it. Add requires an accounts
 * object with an admin account, while update checks each account only when it is present. Missing
 * values raise MandatoryParameterIsNotSpecifiedException, malformed ones
 * InvalidParameterFormatException, and a null DTO raises a HandlerException with the body-parse
 * error code.
 */
using System;
using System.Text.Json;
using ErrorResponse;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.OpenStack;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Common.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.VIIS.Serialization;
using HandlerException = ErrorResponse.HandlerException;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Infrastructures
{
    [ServiceLogTarget]
    [SvmManagementLogTarget]
    public class InfrastructuresControllerDtoValidator
    {
        /// <summary>
        /// A null DTO is reported with the request-body parse error code before any field is read.
        /// ValidateType must run before the settings and account checks because its out value feeds
        /// both.
        /// </summary>
        public static void ThrowIfInvalidAddInfrastructureDto(InfrastructureDto dto, IComponentLogger logger)
        {
            if (dto is null)
            {
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }

            ValidateAddress(dto.Address, logger);

            ValidateType(dto.Type, logger, out InfrastructureType infrastructureType);

            ValidateSpecificSettings(infrastructureType, dto, logger);

            // Unlike update, an add request must carry an Accounts object with an admin account;
            // the read-only account stays optional.
            if (dto.Accounts is null)
            {
                logger.Info("Infrastructure accounts are not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(InfrastructureDto.Accounts));
            }

            if (dto.Accounts.AdminAccount is null)
            {
                logger.Info("Infrastructure admin account is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(InfrastructureAccountsDto.AdminAccount));
            }

            ValidateAdminAccount(dto.Accounts.AdminAccount, infrastructureType, logger);

            var readOnlyAccount = dto.Accounts.ReadOnlyAccount;
            if (readOnlyAccount != null)
            {
                ValidateReadOnlyAccount(dto.Accounts.ReadOnlyAccount, infrastructureType, logger);
            }
        }

        /// <summary>
        /// Update repeats the address, type and settings checks, so those fields must be sent in
        /// full every time. Accounts are validated only when supplied, so an update with no
        /// Accounts object passes.
        /// </summary>
        public static void ThrowIfInvalidUpdateInfrastructureDto(InfrastructureDto dto, IComponentLogger logger)
        {
            if (dto is null)
            {
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }

            ValidateAddress(dto.Address, logger);
            ValidateType(dto.Type, logger, out InfrastructureType infrastructureType);
            ValidateSpecificSettings(infrastructureType, dto, logger);

            // The null-conditional access lets a missing Accounts object skip both account checks
            // instead of throwing.
            var adminAccount = dto.Accounts?.AdminAccount;
            if (adminAccount != null)
            {
                ValidateAdminAccount(dto.Accounts.AdminAccount, infrastructureType, logger);
            }

            var readOnlyAccount = dto.Accounts?.ReadOnlyAccount;
            if (readOnlyAccount != null)
            {
                ValidateReadOnlyAccount(dto.Accounts.ReadOnlyAccount, infrastructureType, logger);
            }
        }

        /// <summary>
        /// Parsing is delegated to ServiceAddress.TryCreate, and only the empty and invalid-format
        /// statuses throw. Any other status, including success, returns without throwing, and the
        /// parsed address is discarded.
        /// </summary>
        private static void ValidateAddress(string address, IComponentLogger logger)
        {
            var status = ServiceAddress.TryCreate(address, out ServiceAddress service);
            switch (status)
            {
                case ServiceAddressCreationStatus.AddressIsEmpty:
                    logger.Info("Infrastructure address is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(address));
                case ServiceAddressCreationStatus.InvalidAddressFormat:
                    // The logged status is always InvalidAddressFormat here.
                    logger.Info($"Infrastructure address is invalid: {status}");
                    throw new InvalidParameterFormatException(nameof(address), "Invalid format of infrastructure address");
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input is reported as missing. Any other string that
        /// DtoToModelConverter cannot map is reported as malformed, with every accepted string from
        /// DtoToInfrastructureType listed in the message. The out value is assigned only on
        /// success, because every failure path throws.
        /// </summary>
        private static void ValidateType(string type, IComponentLogger logger, out InfrastructureType infrastructureType)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                logger.Info("Infrastructure type is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(type));
            }

            if (!DtoToModelConverter.TryGetInfrastructureType(type, out InfrastructureType parsedType))
            {
                logger.Info("Infrastructure type is invalid");
                throw new InvalidParameterFormatException(nameof(type), $"Infrastructure type must be equal to one of this values: {string.Join(", ", Converters.DtoMappings.DtoToInfrastructureType.GetAllStringValues())}");
            }

            infrastructureType = parsedType;
        }

        private static void ValidateAdminAccount(InfrastructureAdminAccountDto adminAccountDto,
            InfrastructureType infrastructureType, IComponentLogger logger)
        {
            if (string.IsNullOrWhiteSpace(adminAccountDto.Name))
            {
                logger.Info("Infrastructure admin account name is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Admin account name");
            }

            if (string.IsNullOrWhiteSpace(adminAccountDto.PasswordBase64))
            {
                logger.Info("Infrastructure admin account password is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Admin account password");
            }

            // TryFromBase64String returns false when the destination is too small, so the buffer
            // is sized to the input length, which is never smaller than the decoded size; for
            // example, an 8-character string decodes to at most 6 bytes. A false result therefore
            // means a malformed string, and the decoded bytes are thrown away.
            if (!Convert.TryFromBase64String(adminAccountDto.PasswordBase64,
                new Span<byte>(new byte[adminAccountDto.PasswordBase64.Length]), out _))
            {
                logger.Info("Infrastructure admin password is not a valid base64 string");
                throw new InvalidParameterFormatException(nameof(adminAccountDto.PasswordBase64),
                    "Infrastructure admin password is not a valid base64 string");
            }

            // The domain is demanded only for types that IsOpenStackPlatform accepts; for other
            // types an empty domain passes.
            if (infrastructureType.IsOpenStackPlatform() && string.IsNullOrWhiteSpace(adminAccountDto.Domain))
            {
                logger.Info("Infrastructure admin account domain is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Admin account domain");
            }
        }

        /// <summary>
        /// Applies the same rules as ValidateAdminAccount, with read-only wording in its messages
        /// and parameter names, so a rule change is needed in both to keep them in step.
        /// </summary>
        private static void ValidateReadOnlyAccount(InfrastructureReadOnlyAccountDto readOnlyAccountDto,
            InfrastructureType infrastructureType, IComponentLogger logger)
        {
            if (string.IsNullOrWhiteSpace(readOnlyAccountDto.Name))
            {
                logger.Info("Infrastructure readonly account name is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Readonly account name");
            }

            if (string.IsNullOrWhiteSpace(readOnlyAccountDto.PasswordBase64))
            {
                logger.Info("Infrastructure readonly account password is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Readonly account password");
            }

            if (!Convert.TryFromBase64String(readOnlyAccountDto.PasswordBase64,
                new Span<byte>(new byte[readOnlyAccountDto.PasswordBase64.Length]), out _))
            {
                logger.Info("Infrastructure readonly password is not a valid base64 string");
                throw new InvalidParameterFormatException(nameof(readOnlyAccountDto.PasswordBase64),
                    "Infrastructure readonly password is not a valid base64 string");
            }

            if (infrastructureType.IsOpenStackPlatform() && string.IsNullOrWhiteSpace(readOnlyAccountDto.Domain))
            {
                logger.Info("Infrastructure readonly account domain is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Readonly account domain");
            }
        }

        /// <summary>
        /// Only the three OpenStack variants listed have settings to check; every other type
        /// returns without reading SpecificSettingsElement.
        /// </summary>
        private static void ValidateSpecificSettings(InfrastructureType infrastructureType, InfrastructureDto dto, IComponentLogger logger)
        {
            switch (infrastructureType)
            {
                case InfrastructureType.TionixOpenStack:
                case InfrastructureType.OpenStack:
                case InfrastructureType.VkCloudOpenStack:
                    OpenStackSpecificSettingsDto spec = null;

                    try
                    {
                        // Any exception from reading the raw JSON or deserializing it is logged at
                        // error level and rethrown as a format error, so callers never receive the
                        // serializer's own exception.
                        spec = JsonSerializerUtils.Deserialize<OpenStackSpecificSettingsDto>(dto.SpecificSettingsElement.GetRawText());
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Error while parsing infrastructure specific settings");
                        throw new InvalidParameterFormatException("Specific settings", "Cannot parse infrastructure specific settings");
                    }

                    // The null-conditional covers settings that deserialize to null, such as a
                    // JSON null, which are reported as a missing protocol rather than failing with
                    // a null reference.
                    if (string.IsNullOrWhiteSpace(spec?.Protocol))
                    {
                        logger.Info("Infrastructure protocol is not specified");
                        throw new MandatoryParameterIsNotSpecifiedException("Protocol");
                    }

                    // The comparison is exact and case-sensitive: "https" passes, while "HTTPS" or
                    // "ftp" is rejected.
                    if (spec.Protocol != "https" && spec.Protocol != "http")
                    {
                        logger.Info("Infrastructure protocol is invalid");
                        throw new InvalidParameterFormatException("Protocol", "Protocol must be http or https");
                    }

                    break;
                default:
                    return;
            }
        }
    }
}
