/*
 * Checks an incoming infrastructure DTO field by field and throws on the first failed rule,
 * logging a short reason at Info level just before each throw except the null-body check. The
 * order is fixed: body present, address, type given and known, then for OpenStack types a protocol
 * of http or https, then username and password, then for OpenStack types a domain. A request with
 * several problems therefore reports only the earliest one.
 */
using System;
using System.Linq;
using Common.Exceptions;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.VIIS.Logging;
using ErrorResponse;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Infrastructures
{
    /// <summary>
    /// Выполняет валидацию dto-моделей для <see cref="ApiV1InfrastructuresController"/>
    /// </summary>
    public class InfrastructuresControllerDtoValidator
    {
        /// <summary>
        /// Выполняет валидацию dto-модели инфраструктуры и выбрасывает исключение, если она не выполняет нужных требований
        /// </summary>
        public static void ThrowIfInvalidInfrastructureDto(InfrastructureDtoV1 dto, IComponentLogger logger)
        {
            // Array Contains uses ordinal string equality, so "HTTPS" or "Http" is rejected as an
            // invalid protocol.
            var protocols = new[] {"http", "https"};
            if (dto == null)
            {
                // This HandlerException type is one the controller's exception filter maps to
                // BadRequest.
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }
            if (string.IsNullOrWhiteSpace(dto.Address))
            {
                logger.Info("Infrastructure address is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Address));
            }
            // Uses IsNullOrEmpty, not IsNullOrWhiteSpace, so a whitespace-only type is not
            // reported as missing and goes on to the lookup below.
            if (string.IsNullOrEmpty(dto.Type))
            {
                logger.Info("Infrastructure type is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Type));
            }
            // The error text lists every accepted string from the same mapping that the
            // infrastructureTypes endpoint returns.
            if (!DtoToModelConverter.TryGetInfrastructureType(dto.Type, out var type))
            {
                logger.Info("Infrastructure type is invalid");
                throw new InvalidParameterFormatException(
                    nameof(dto.Type), "Infrastructure type must be equal to one of this values: " + string.Join(", ", DtoMappings.DtoToInfrastructureType.GetAllStringValues()));
            }
            if(type.IsOpenStackPlatform())
            {
                if (string.IsNullOrWhiteSpace(dto.Protocol))
                {
                    logger.Info("Infrastructure protocol is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Protocol));
                }
                if (!protocols.Contains(dto.Protocol))
                {
                    logger.Info("Infrastructure protocol is invalid");
                    throw new InvalidParameterFormatException(
                        nameof(dto.Protocol), "Protocol must be http or https");
                }
            }
            // Username and password are required for every type; the exceptions name them "Account
            // name" and "Account password" rather than the DTO property names.
            if (string.IsNullOrWhiteSpace(dto.Username))
            {
                logger.Info("Infrastructure admin account name is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Account name");
            }
            if (string.IsNullOrWhiteSpace(dto.Password))
            {
                logger.Info("Infrastructure admin account password is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Account password");
            }
            // The domain is required only for OpenStack platforms; other types may leave it empty.
            if (type.IsOpenStackPlatform() && string.IsNullOrWhiteSpace(dto.Domain))
            {
                logger.Info("Infrastructure admin account domain is not specified");
                throw new MandatoryParameterIsNotSpecifiedException("Account domain");
            }
        }
    }
}
