/*
 * Exposes deploy, configure and delete operations for SVMs on one route, chosen by HTTP verb
 * (POST, PUT, DELETE), and each takes the same SvmScenarioDto body. Each action turns the DTO into
 * a scenario model through DtoToModelConverter, passing the controller's logger, then hands that
 * model to the injected ISvmManager. It wraps the converted result in 202 Accepted. Exceptions
 * from conversion or the manager reach SvmScenarioControllerExceptionFilterAttribute, which turns
 * them into error responses.
 */
using AspNet.WebApi.Core.Extension.Json;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.Viis.Tasks.Dto.Converters;
using Microsoft.AspNetCore.Mvc;
using Daldario.VIIS.Authorization.Json;
using Daldario.Viis.Infrastructures.Dto.Scenarios;
using Microsoft.AspNetCore.Http;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;

[Route("api/3.0/management/deployment/svm")]
[ServiceFilter(typeof(SvmScenarioControllerExceptionFilterAttribute))]
[SvmManagementLogTarget]
public class ApiV3SvmScenarioController : JsonBasedApiController
{
    private readonly ISvmManager _svmManager;
    private readonly IComponentLogger _logger;

    public ApiV3SvmScenarioController(IComponentLogger parentComponentLogger, ISvmManager svmManager)
    {
        // The child logger is keyed by the runtime type, and the same instance is passed into
        // every DtoToModelConverter call below.
        _logger = parentComponentLogger.CreateChildLogger(GetType());
        _svmManager = svmManager;
    }

    [HttpPost]
    [AuthorizeRoles("V3AuthPolicy", "Admin")]
    public IActionResult DeploySvm([FromBody] SvmScenarioDto deployScenarioDto)
    {
        var deployScenario = DtoToModelConverter.ToDeployScenarioModel(deployScenarioDto, _logger);
        var result = _svmManager.DeploySvm(deployScenario);

        // 202 rather than 200 is returned with the converted manager result; the HTTP status does
        // not depend on the result's content.
        return Accepted(DtoConverter.ToDto(result));
    }
    
    [HttpPut]
    [AuthorizeRoles("V3AuthPolicy", "Admin")]
    public IActionResult ConfigureSvm([FromBody] SvmScenarioDto configureScenarioDto)
    {
        var configScenario = DtoToModelConverter.ToConfigScenarioModel(configureScenarioDto, _logger);
        var result = _svmManager.ConfigureSvm(configScenario);

        return Accepted(DtoConverter.ToDto(result));
    }
    
    [HttpDelete]
    [AuthorizeRoles("V3AuthPolicy", "Admin")]
    public IActionResult DeleteSvm([FromBody] SvmScenarioDto deleteScenarioDto)
    {
        var deleteScenario = DtoToModelConverter.ToDeleteScenarioModel(deleteScenarioDto, _logger);
        var result = _svmManager.DeleteSvm(deleteScenario);

        return Accepted(DtoConverter.ToDto(result));
    }
}
