/*
 * Checks an NSX connection DTO field by field and throws on the first problem, logging the reason
 * at info level first. The order is null body, type, address, username, then password. A null body
 * raises a HandlerException with the parse error code, missing fields raise
 * MandatoryParameterIsNotSpecifiedException, and malformed ones raise
 * InvalidParameterFormatException.
 */
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using static Daldario.Viis.Infrastructures.WebApi.Converters.DtoMappings;
using Common.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using ErrorResponse;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Nsx
{
    public class NsxDtoValidator
    {
        public static void ThrowIfInvalidNsxSettings(NsxConnectionInfoDto dto, IComponentLogger logger)
        {
            if (dto is null)
            {
                throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
            }

            if (string.IsNullOrWhiteSpace(dto.Type))
            {
                logger.Info("NSX type is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Type));
            }

            // The parsed enum value is discarded; only whether the string maps through
            // DtoToNsxType matters. The failure message lists every accepted value.
            if (!DtoToNsxType.TryGetEnumValue(dto.Type, out NsxType _))
            {
                logger.Info("NSX type is invalid");
                throw new InvalidParameterFormatException(nameof(dto.Type), $"NSX type must be equal to one of this values: {string.Join(", ", DtoToNsxType.GetAllStringValues())}");
            }

            // Only the empty and invalid-format statuses throw; any other result from TryCreate
            // lets validation continue, and the parsed address is not kept.
            switch (ServiceAddress.TryCreate(dto.Address, out ServiceAddress address))
            {
                case ServiceAddressCreationStatus.AddressIsEmpty:
                    logger.Info("NSX address is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Address));
                case ServiceAddressCreationStatus.InvalidAddressFormat:
                    logger.Info("Invalid format of NSX address");
                    throw new InvalidParameterFormatException(nameof(dto.Address), "Invalid format of NSX address");
            };

            if (string.IsNullOrWhiteSpace(dto.Username))
            {
                logger.Info("NSX username is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Username));
            }

            // The password is checked only for presence; unlike infrastructure account passwords,
            // it does not have to be base64.
            if (string.IsNullOrWhiteSpace(dto.Password))
            {
                logger.Info("NSX password is not specified");
                throw new MandatoryParameterIsNotSpecifiedException(nameof(dto.Password));
            }
        }
    }
}
