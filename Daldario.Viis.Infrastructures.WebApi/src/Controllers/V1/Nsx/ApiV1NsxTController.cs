using System;
using System.Threading.Tasks;
using AspNet.WebApi.Core.Extension.Xml;
using Common.Attributes;
using Common.Exceptions;

using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.NsxT;
using Daldario.Viis.Infrastructures.NsxT.Exceptions;
using Daldario.Viis.Infrastructures.WebApi.Converters;

using Microsoft.AspNetCore.Mvc;

using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.VIIS.Authorization.Xml;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Nsx;

/// <summary>
/// Контроллер API, обрабатывающий запросы, связанные с виртуальными сетями.
/// </summary>
/// <param name="nsxConnectionsManager">Менеджер соединений с NSX.</param>
/// <param name="infrastructuresManager">Менеджер ИТ-инфраструктур.</param>
/// <param name="parentLogger">Родительский логгер.</param>
[Route("api/1.0/virtualization/infrastructures")]
[ServiceFilter(typeof(ApiV1NsxTControllerExceptionFilterAttribute))]
[ApiExplorerSettings(IgnoreApi=true)]
public class ApiV1NsxTController(
    INsxManager nsxConnectionsManager,
    IInfrastructuresManager infrastructuresManager,
    IComponentLogger parentLogger)
    : XmlBasedApiController
{
    private readonly INsxManager _nsxConnectionsManager = nsxConnectionsManager;
    private readonly IInfrastructuresManager _infrastructuresManager = infrastructuresManager;
    private readonly IComponentLogger _logger = parentLogger.CreateChildLogger(typeof(ApiV1NsxTController));

    /// <summary>
    /// Проверка связи с NSX-T.
    /// </summary>
    /// <param name="infrastructureIdParam">Идентификатор инфраструктуры.</param>
    /// <param name="dto">
    /// Параметры соединения с NSX для проверки.
    /// <para>
    /// <see cref="NsxTConnectionInfoDto.Address"/> должен быть задан <br/>
    /// <see cref="NsxTConnectionInfoDto.Username"/> должен быть задан <br/>
    /// <see cref="NsxTConnectionInfoDto.Password"/> должен быть задан <br/>
    /// </para>
    /// </param>
    /// <exception cref="MandatoryParameterIsNotSpecifiedException">Если в <paramref name="dto"/> не заданы требуемые параметры.</exception>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID; <br/>
    /// Если в <paramref name="dto"/> переданы некорректные параметры.
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура не найдена.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpPost]
    [Route("{infrastructureIdParam}/nsx-t/testConnection")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin" })]
    public async Task<IActionResult> TestConnection(
        [FromRoute]string infrastructureIdParam,
        [FromBody]NsxTConnectionInfoDto? dto)
    {
        // Resolving the infrastructure first means an unknown id gives 404 before the body is
        // validated.
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        IInfrastructureAdapter infrastructure = _infrastructuresManager.GetInfrastructure(infrastructureId);

        // ModelToDtoConverter.ToModel receives the logger along with the possibly null dto; that
        // is the logger NsxDtoValidator.ThrowIfInvalidNsxTSettings takes.
        NsxConnectionSettings nsxConnectionSettings = ModelToDtoConverter.ToModel(dto, _logger);

        // This check runs outside the try block, so its exceptions go through the exception filter
        // as HTTP errors. They are not folded into a test result.
        _nsxConnectionsManager.CheckIsNsxSupportedForInfrastructure(infrastructure, nsxConnectionSettings);

        // Every failure of the live connection attempt is returned as 200 with a status. Only the
        // status and message in the body show whether the test passed.
        try
        {
            using NsxTClient nsxClient = new(_logger);
            await nsxClient.TestConnection(nsxConnectionSettings.Address, nsxConnectionSettings.Username, nsxConnectionSettings.Password);
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.Ok));
        }
        catch (NsxTRestCertificateUntrustedException ex)
        {
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.CertificateError, ex));
        }
        catch (NsxTRestConnectionException ex)
        {
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.NetworkConnectionError, ex));
        }
        catch (NsxTRestForbiddenException ex)
        {
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.NotEnoughPrivileges, ex));
        }
        catch (NsxTRestUnauthorizedException ex)
        {
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.InvalidCredentials, ex));
        }
        catch (Exception ex)
        {
            return Ok(CreateTestConnectionResult(NsxTTestConnectionStatus.ProtocolError, ex));
        }
    }

    /// <summary>
    /// Получить информацию о подключении к серверу NSX-T, отвечающему за ИТ-инфраструктуру с идентификатором <paramref name="infrastructureIdParam"/>.
    /// </summary>
    /// <param name="infrastructureIdParam">Идентификатор ИТ-инфраструктуры.</param>
    /// <returns>
    /// Информация о подключении к серверу NSX-T, отвечающему за ИТ-инфраструктуру с идентификатором <paramref name="infrastructureIdParam"/>, в формате <see cref="NsxTConnectionInfoDto"/>.
    /// </returns>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID;
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <exception cref="NsxConnectionNotFoundException">Если для ИТ-инфраструктуры не задан NSX(не существует <see cref="INsxConnection"/>).</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура или NSX не найдены.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpGet]
    [Route("{infrastructureIdParam}/nsx-t")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin" })]
    public IActionResult GetConnectionInfo(
        [FromRoute]string infrastructureIdParam)
    {
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        // This call makes a missing infrastructure give InfrastructureNotFoundException before the
        // connection lookup, so the 404 error codes tell the two cases apart.
        _infrastructuresManager.CheckInfrastructureExistence(infrastructureId);
        INsxConnection nsx = _nsxConnectionsManager.GetNsxConnectionForInfrastructure(infrastructureId);

        // A stored connection of another type is hidden from this version of the API. It gets the
        // same 404 as having no connection at all.
        if (nsx.NsxConnectionSettings.Type != NsxType.NsxT)
        {
            //возвращаем 404, так как API версии v1 работает только с NSX-T
            throw new NsxConnectionNotFoundException(infrastructureId);
        }

        return Ok(DtoToModelConverter.ToNsxTDtoV1(nsx.NsxConnectionSettings));
    }

    /// <summary>
    /// Установить параметры соединения для взаимодействия с сервером NSX-T, отвечающим за ИТ-инфраструктуру с идентификатором <paramref name="infrastructureIdParam"/>.
    /// </summary>
    /// <param name="infrastructureIdParam">Идентификатор ИТ-инфраструктуры.</param>
    /// <param name="connectionInfoDto">
    /// Информация о подключении.
    /// <para>
    /// <see cref="NsxTConnectionInfoDto.Address"/> должен быть задан <br/>
    /// <see cref="NsxTConnectionInfoDto.Username"/> должен быть задан <br/>
    /// <see cref="NsxTConnectionInfoDto.Password"/> должен быть задан <br/>
    /// </para>
    /// </param>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID; <br/>
    /// Если <paramref name="connectionInfoDto"/> не является допустимым NsxTConnectionInfoDto.
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура не найдена.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpPut]
    [Route("{infrastructureIdParam}/nsx-t")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin" })]
    public IActionResult SetConnectionInfo(
        [FromRoute]string infrastructureIdParam,
        [FromBody]NsxTConnectionInfoDto? connectionInfoDto)
    {
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        // The body is validated before the infrastructure is looked up. That is the opposite order
        // from TestConnection, so here a bad body gives 400 even when the id is unknown.
        NsxConnectionSettings settings = ModelToDtoConverter.ToModel(connectionInfoDto, _logger);
        IInfrastructureAdapter infrastructure = _infrastructuresManager.GetInfrastructure(infrastructureId);
        // No type check is done here, so a PUT through this API replaces whatever connection the
        // infrastructure had, of any type, with the given settings.
        _nsxConnectionsManager.RegisterNsxForInfrastructure(infrastructure, settings);
        return Ok();
    }

    /// <summary>
    /// Удалить информацию о подключении к серверу NSX-T, отвечающему за ИТ-инфраструктуру с идентификатором <paramref name="infrastructureIdParam"/>.
    /// </summary>
    /// <param name="infrastructureIdParam">Идентификатор ИТ-инфраструктуры.</param>
    /// <exception cref="InvalidParameterFormatException">
    /// Если <paramref name="infrastructureIdParam"/> не является допустимым GUID;
    /// </exception>
    /// <exception cref="InfrastructureNotFoundException">Если инфраструктура с идентификатором <paramref name="infrastructureIdParam"/> не была найдена.</exception>
    /// <exception cref="NsxConnectionNotFoundException">Если для ИТ-инфраструктуры не задан NSX(не существует <see cref="INsxConnection"/>).</exception>
    /// <response code="200">ОК</response>
    /// <response code="400">Если какой-либо из входных параметров не соответствует формату.</response>
    /// <response code="404">Если инфраструктура не найдена.</response>
    /// <response code="500">Если произошла внутренняя ошибка сервера.</response>
    [HttpDelete]
    [Route("{infrastructureIdParam}/nsx-t")]
    [AuthorizeRoles("V1AuthPolicy", new[] { "Admin" })]
    public IActionResult DeleteConnectionInfo(
        [FromRoute]string infrastructureIdParam)
    {
        InfrastructureId infrastructureId = new(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
        _infrastructuresManager.CheckInfrastructureExistence(infrastructureId);
        INsxConnection nsxConnection = _nsxConnectionsManager.GetNsxConnectionForInfrastructure(infrastructureId);

        // Without this check, a DELETE through this API could remove a connection of another type
        // that GET here cannot even see.
        if (nsxConnection.NsxConnectionSettings.Type != NsxType.NsxT)
        {
            //возвращаем 404, так как API версии v1 работает только с NSX-T
            throw new NsxConnectionNotFoundException(infrastructureId);
        }

        _nsxConnectionsManager.RemoveNsxConnection(infrastructureId);

        return Ok();
    }

    /// <summary>
    /// Message is null on success. On failure it is the exception text, which is passed to the
    /// caller unchanged.
    /// </summary>
    private static NsxTTestConnectionResultDto CreateTestConnectionResult(NsxTTestConnectionStatus status, Exception? exception = null)
    {
        return new NsxTTestConnectionResultDto
        {
            Status = DtoToModelConverter.ToDto(status),
            Message = exception?.Message
        };
    }
}
