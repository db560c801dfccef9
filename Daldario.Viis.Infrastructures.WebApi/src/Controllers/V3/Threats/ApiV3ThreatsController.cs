using AspNet.WebApi.Core.Extension.Json;
using Common.Attributes;
using Common.Exceptions;
using ErrorResponse;
using Daldario.VIIS.Authorization.Json;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Models.Exceptions;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Threat;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Threats
{
    /// <summary>
    /// Filter to handle errors of ApiV3ThreatsController
    /// </summary>
    public sealed class ApiV3ThreatsControllerExceptionFilterAttribute : JsonViisExceptionFilterAttribute
    {
        /// <summary>
        /// ApiV3ThreatsControllerExceptionFilterAttribute constructor.
        /// </summary>
        /// <param name="parentLogger"><see cref="IComponentLogger"/>.</param>
        public ApiV3ThreatsControllerExceptionFilterAttribute(IComponentLogger parentLogger)
            : base(parentLogger.CreateChildLogger(typeof(ApiV3ThreatsControllerExceptionFilterAttribute)))
        {

        }

        /// <inheritdoc />
        protected override HttpResponseMessage CreateErrorContent(Exception e)
        {
            // Arms are tried top to bottom, so the specific exception types must stay above
            // VirtualizationException and the catch-all arm, or they would be reported with less
            // specific codes.
            return e switch
            {
                InfrastructureNotFoundException => ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InfrastructureNotFound, e),
                MandatoryParameterIsNotSpecifiedException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.ERR_MandatoryParameterIsNotSpecified, e),
                InvalidParameterFormatException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InvalidParameterFormat, e),
                NsxNotConnectedException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.THREAT_SecurityServiceNotConnected, e),
                NsxConnectionNotFoundException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.THREAT_SecurityServiceNotFound, e),
                HandlerException handlerException => ErrorContent(HttpStatusCode.BadRequest, handlerException.Code, handlerException),
                VirtualizationException => ErrorContent(HttpStatusCode.BadRequest, e),
                { } => ErrorContent(HttpStatusCode.InternalServerError, e),
                _ => null
            };
        }
    }

    /// <summary>
    /// Controller for threat management.
    /// </summary>
    [Route("api/3.0/infrastructures")]
    [ServiceFilter(typeof(ApiV3ThreatsControllerExceptionFilterAttribute))]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ApiV3ThreatsController : JsonBasedApiController
    {
        /// <summary>
        /// The manager resolves a security service per infrastructure; an unknown id surfaces as
        /// InfrastructureNotFoundException, which the filter maps to 404.
        /// </summary>
        private readonly IInfrastructuresManager _infrastructuresManager;

        /// <summary>
        /// ApiV3ThreatsController constructor.
        /// </summary>
        /// <param name="infrastructuresManager">Manager of virtual infrastructures.</param>
        public ApiV3ThreatsController(IInfrastructuresManager infrastructuresManager)
        {
            _infrastructuresManager = infrastructuresManager;
        }

        /// <summary>
        /// Registers threats at machines.
        /// </summary>
        /// <param name="infrastructureIdParam">Infrastructure identifier as a GUID-string.</param>
        /// <param name="machineUuidStr">Machine UUID-string.</param>
        /// <param name="threat">Threat to register.</param>
        /// <remarks>
        /// Sample thread registration
        /// ```json
        /// type file:
        /// {
        ///     "type": "file"
        /// }
        /// ```
        /// </remarks>
        /// <returns>200 OK.</returns>
        /// <response code="200">Threat was successfully registered.</response>
        /// <response code="400">Invalid identifiers or incorrect data format.</response>
        /// <response code="404">Infrastructure not found at server.</response>
        /// <response code="500">Server internal error.</response>
        [HttpPost]
        [AuthorizeRolesAttribute("V3AuthPolicy", roles: new[] { "Admin", "ValuePublisher" })]
        [Route("{infrastructureIdParam}/{machineUuidStr}/threats")]
        public IActionResult PostThreat([FromRoute] string infrastructureIdParam, [FromRoute] string machineUuidStr, [FromBody] ThreatDto threat)
        {
            // A missing or unparseable body binds to null, so this check stops the converter from
            // receiving null.
            if (threat == null)
            {
                throw new ValidationException(message: "Threat cannot be null.");
            }

            // The body is converted before the route values are parsed, so a bad body is reported
            // ahead of a bad infrastructure id or machine UUID.
            var threatModel = DtoToModelConverter.ToModel(threat);
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            var machineUuid = ParametersUtils.ParseGuidOrThrow(machineUuidStr, "machine uuid");

            // The UUID is passed on in its canonical hyphenated lower-case form, so a request sent
            // with braces or upper case registers against the same machine key.
            _infrastructuresManager.GetSecurityService(infrastructureId)
                .RegisterThreat(machineUuid.ToString(), threatModel);
            return Ok();
        }

        /// <summary>
        /// Unregisters threats at machines.
        /// </summary>
        /// <param name="infrastructureIdParam">Infrastructure identifier as a GUID-string.</param>
        /// <param name="machineUuidStr">Machine UUID-string.</param>
        /// <param name="type">Threat type.</param>
        /// <returns>200 OK.</returns>
        /// <response code="200">Threat was successfully unregistered.</response>
        /// <response code="400">Invalid identifiers or incorrect data format.</response>
        /// <response code="404">Infrastructure not found at server.</response>
        /// <response code="500">Server internal error.</response>
        [HttpDelete]
        [AuthorizeRolesAttribute("V3AuthPolicy", roles: new[] { "Admin", "ValuePublisher" })]
        [Route("{infrastructureIdParam}/{machineUuidStr}/threats")]
        public IActionResult DeleteThreat([FromRoute] string infrastructureIdParam, [FromRoute] string machineUuidStr, [FromQuery][WrappingEnum(typeof(ThreatType), null)] string type)
        {
            // The type comes from the query string and is converted before the identifiers, so an
            // invalid type is reported first.
            var threatType = DtoToModelConverter.ToThreatTypeModel(type);
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            var machineUuid = ParametersUtils.ParseGuidOrThrow(machineUuidStr, "machine uuid");

            // The machine UUID is normalised in the same way as in PostThreat, so removal matches
            // the key the threat was registered under.
            _infrastructuresManager.GetSecurityService(infrastructureId)
                .UnregisterThreat(machineUuid.ToString(), threatType);
            return Ok();
        }
    }
}
