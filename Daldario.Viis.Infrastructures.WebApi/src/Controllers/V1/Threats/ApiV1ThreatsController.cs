using System;
using Common.Attributes;
using Common.Exceptions;

using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.Virtualization.Models.Exceptions;

using Microsoft.AspNetCore.Mvc;

using ErrorResponse;

using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.VIIS.Authorization.Xml;
using Daldario.VIIS.Logging;
using AspNet.WebApi.Core.Extension.Xml;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Threats;

/// <summary>
/// Контроллер API, обрабатывающий запросы, связанные с оповещениями об угрозах на КУМе.
/// </summary>
/// <param name="infrastructuresManager">Менеджер ИТ-инфраструктур.</param>
[Route("api/1.0/virtualization/infrastructures")]
[ServiceFilter(typeof(ApiV1ThreatsControllerExceptionFilterAttribute))]
[ApiExplorerSettings(IgnoreApi=true)]
public class ApiV1ThreatsController(
    IInfrastructuresManager infrastructuresManager)
    : XmlBasedApiController
{
    private readonly IInfrastructuresManager _infrastructuresManager = infrastructuresManager;

    /// <summary>
    /// Оповещение КУМа об угрозе на ВМ.
    /// </summary>
    /// <param name="infrastructureIdParam">
    /// Идентификатор инфраструктуры.
    /// </param>
    /// <param name="machineUuidStr">UUID ВМ.</param>
    /// <param name="threat">Угроза.</param>
    /// <exception cref="ValidationException">Если <paramref name="threat"/> равен <see langword="null"/>.</exception>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID; <br/>
    /// Если <paramref name="threat"/> не является допустимым ThreatDto; <br/>
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура не найдена.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpPost]
    [Route("{infrastructureIdParam}/{machineUuidStr}/threats")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin", "ValuePublisher" })]
    public IActionResult PostThreat(
        [FromRoute]string infrastructureIdParam,
        [FromRoute]string machineUuidStr,
        [FromBody]ThreatDto? threat)
    {
        // A missing or empty body binds to null; this check turns it into a ValidationException.
        // The filter has no case for that type, so it is answered with 500, not 400.
        if (threat == null)
        {
            throw new ValidationException("Threat cannot be null.");
        }

        // The body is converted before the route values are parsed, so a bad body is reported
        // ahead of a bad infrastructure id or machine UUID.
        Threat threatModel = DtoToModelConverter.ToModel(threat);
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        // Parsing and then formatting again gives the security service one canonical form:
        // lowercase with hyphens, whatever casing or braces the client used.
        Guid machineUuid = ParametersUtils.ParseGuidOrThrow(machineUuidStr, "machine uuid");

        // The security service for the infrastructure is looked up on every request and never kept
        // in a field. An unknown id throws InfrastructureNotFoundException, which the filter maps
        // to 404.
        _infrastructuresManager.GetSecurityService(infrastructureId)
            .RegisterThreat(machineUuid.ToString(), threatModel);

        return Ok();
    }

    /// <summary>
    /// Оповещение о снятии угрозы на ВМ.
    /// </summary>
    /// <param name="infrastructureIdParam">
    /// Идентификатор инфраструктуры.
    /// </param>
    /// <param name="machineUuidStr">UUID ВМ.</param>
    /// <param name="type">Тип угрозы для снятия.</param>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID; <br/>
    /// Если <paramref name="type"/> не является допустимым ThreatType;
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура не найдена.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpDelete]
    [Route("{infrastructureIdParam}/{machineUuidStr}/threats")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin", "ValuePublisher" })]
    public IActionResult DeleteThreat(
        [FromRoute]string infrastructureIdParam,
        [FromRoute]string machineUuidStr,
        [FromQuery][WrappingEnum(typeof(ThreatType))]string type)
    {
        // The threat type string is converted first, so an unknown type fails before either route
        // value is checked.
        ThreatType threatTypeModel = DtoToModelConverter.ToThreatTypeModel(type);
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        Guid machineUuid = ParametersUtils.ParseGuidOrThrow(machineUuidStr, "machine uuid");

        // The UUID is formatted in the same canonical way as in PostThreat, so a removal finds the
        // entry a registration made.
        _infrastructuresManager.GetSecurityService(infrastructureId)
            .UnregisterThreat(machineUuid.ToString(), threatTypeModel);

        return Ok();
    }
}
