using ErrorResponse;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Common.Exceptions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Nsx;

/// <summary>
/// Валидация DTO, связанных с вирт. сетями
/// </summary>
public class NsxDtoValidator
{
    /// <summary>
    /// Провалидировать <see cref="NsxTConnectionInfoDto"/>.
    /// </summary>
    /// <exception cref="HandlerException">
    /// Если <paramref name="dto"/> не передан.
    /// </exception>
    /// <exception cref="MandatoryParameterIsNotSpecifiedException">
    /// Если в <paramref name="dto"/>:<br/>
    /// <see cref="NsxTConnectionInfoDto.Address"/> не задан<br/>
    /// <see cref="NsxTConnectionInfoDto.Username"/> не задан<br/>
    /// <see cref="NsxTConnectionInfoDto.Password"/> не задан<br/>
    /// </exception>
    public static void ThrowIfInvalidNsxTSettings(
        NsxTConnectionInfoDto? dto,
        IComponentLogger logger)
    {
        // A missing body is reported with the NoContent error code rather than as a missing field,
        // so callers can tell the two cases apart.
        if (dto == null)
        {
            throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
        }

        // Whitespace-only values count as absent. Checks run in order Address, Username, Password,
        // and only the first missing field is reported.
        if (string.IsNullOrWhiteSpace(dto.Address))
        {
            // Only the field name is logged, never its value, so the password does not reach the
            // log.
            logger.Info("NSX-T address is not specified");
            throw new MandatoryParameterIsNotSpecifiedException(nameof(NsxTConnectionInfoDto.Address));
        }

        if (string.IsNullOrWhiteSpace(dto.Username))
        {
            logger.Info("NSX-T username is not specified");
            throw new MandatoryParameterIsNotSpecifiedException(nameof(NsxTConnectionInfoDto.Username));
        }

        if (string.IsNullOrWhiteSpace(dto.Password))
        {
            logger.Info("NSX-T password is not specified");
            throw new MandatoryParameterIsNotSpecifiedException(nameof(NsxTConnectionInfoDto.Password));
        }
    }
}
