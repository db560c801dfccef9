/*
 * Exposes V3 REST endpoints under api/3.0/infrastructures/{id}/nsx to test, read, set and remove
 * the NSX connection attached to an infrastructure, all restricted to the Admin role of
 * V3AuthPolicy. Each action parses the route id into an InfrastructureId, checks or loads the
 * infrastructure through IInfrastructuresManager, and then delegates to INsxManager. Exceptions
 * that escape an action become error responses through ApiV3NsxControllerExceptionFilterAttribute.
 * TestConnection instead catches failures of the connection attempt itself and reports them as a
 * status inside a successful response.
 */
using System;
using System.Threading.Tasks;
using AspNet.WebApi.Core.Extension.Json;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.NsxT;
using Daldario.Viis.Infrastructures.NsxT.Exceptions;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Daldario.VIIS.Authorization.Json;
using Daldario.VIIS.Logging;
using Microsoft.AspNetCore.Mvc;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Nsx
{
    [Route("api/3.0/infrastructures")]
    [ServiceFilter(typeof(ApiV3NsxControllerExceptionFilterAttribute))]
    public class ApiV3NsxController : JsonBasedApiController
    {
        private readonly INsxManager _nsxConnectionsManager;
        private readonly IInfrastructuresManager _infrastructuresManager;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// The logger is a child of the injected one, created for the runtime type of the
        /// controller.
        /// </summary>
        public ApiV3NsxController(INsxManager nsxConnectionsManager, IInfrastructuresManager infrastructuresManager, IComponentLogger parentLogger)
        {
            _nsxConnectionsManager = nsxConnectionsManager;
            _infrastructuresManager = infrastructuresManager;
            _logger = parentLogger.CreateChildLogger(GetType());
        }
        
        /// <summary>
        /// Test connection to NSX service
        /// </summary>
        [HttpPost]
        [Route("{infrastructureIdParam}/nsx/testConnection")]
        [AuthorizeRoles("V3AuthPolicy", new[] { "Admin" })]
        public async Task<IActionResult> TestConnection([FromRoute] string infrastructureIdParam, [FromBody] NsxConnectionInfoDto dto)
        {
            // Parsing, infrastructure lookup, DTO conversion and the support check all run before
            // the try block. Their failures therefore reach the exception filter as error
            // responses instead of becoming a test status.
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            var infrastructureAdapter = _infrastructuresManager.GetInfrastructure(infrastructureId);
            var model = DtoToModelConverter.ToModel(dto, _logger);
            _nsxConnectionsManager.CheckIsNsxSupportedForInfrastructure(infrastructureAdapter, model);
            try
            {
                switch (model.Type)
                {
                    case NsxType.NsxT:
                    {
                        // The client lives only for this case block and is disposed when the block
                        // ends, whether the test succeeds or throws.
                        using var client = new NsxTClient(_logger);
                        await client.TestConnection(model.Address, model.Username, model.Password);
                        break;
                    }
                    default:
                        // Thrown inside the try, so an unknown type ends up as
                        // ProtocolError with status 200 rather than as an error response.
                        throw new ArgumentOutOfRangeException("NSX type", model.Type, "Unknown NSX type");
                }

                // Every outcome returns HTTP 200, so the caller must read Status; Message carries
                // the exception text only on failure.
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.Ok));
            }
            catch (NsxTRestCertificateUntrustedException ex)
            {
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.CertificateError, ex));
            }
            catch (NsxTRestConnectionException ex)
            {
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.NetworkConnectionError, ex));
            }
            catch (NsxTRestForbiddenException ex)
            {
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.NotEnoughPrivileges, ex));
            }
            catch (NsxTRestUnauthorizedException ex)
            {
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.InvalidCredentials, ex));
            }
            catch (Exception ex)
            {
                // Being last, this handler only sees exceptions that the NSX-T-specific clauses
                // above did not match. Moving it earlier would hide those more precise statuses.
                return Ok(CreateTestConnectionResult(NsxTestConnectionStatus.ProtocolError, ex));
            }
        }

        /// <summary>
        /// Returns NSX connection info for the infrastructure
        /// </summary>
        [HttpGet]
        [Route("{infrastructureIdParam}/nsx")]
        [AuthorizeRoles("V3AuthPolicy", new[] { "Admin" })]
        public IActionResult GetConnectionInfo([FromRoute] string infrastructureIdParam)
        {
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            // Existence is checked first, so an unknown infrastructure fails here before any NSX
            // lookup is attempted.
            _infrastructuresManager.CheckInfrastructureExistence(infrastructureId);
            // If the manager raises NsxConnectionNotFoundException because no connection is
            // registered, the filter answers 404 and skips logging it.
            var nsxConnection = _nsxConnectionsManager.GetNsxConnectionForInfrastructure(infrastructureId);
            return Ok(ModelToDtoConverter.ToDtoV3(nsxConnection.NsxConnectionSettings));
        }

        /// <summary>
        /// Set NSX connection info for the infrastructure
        /// </summary>
        [HttpPut]
        [Route("{infrastructureIdParam}/nsx")]
        [AuthorizeRoles("V3AuthPolicy", new[] { "Admin" })]
        public IActionResult SetConnectionInfo([FromRoute] string infrastructureIdParam, [FromBody] NsxConnectionInfoDto connectionInfoDto)
        {
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            // The body is converted before the infrastructure is loaded, so a conversion failure
            // is reported even for an unknown infrastructure id. The manager then receives the
            // loaded adapter together with the converted settings.
            var nsxConnectionSettings = DtoToModelConverter.ToModel(connectionInfoDto, _logger);
            var infrastructureAdapter = _infrastructuresManager.GetInfrastructure(infrastructureId);
            _nsxConnectionsManager.RegisterNsxForInfrastructure(infrastructureAdapter, nsxConnectionSettings);
            return Ok();
        }

        /// <summary>
        /// Remove NSX connection info for the infrastructure
        /// </summary>
        [HttpDelete]
        [Route("{infrastructureIdParam}/nsx")]
        [AuthorizeRoles("V3AuthPolicy", new[] { "Admin" })]
        public IActionResult DeleteConnectionInfo([FromRoute] string infrastructureIdParam)
        {
            var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));

            // Removal runs only once the infrastructure has been confirmed to exist.
            _infrastructuresManager.CheckInfrastructureExistence(infrastructureId);
            _nsxConnectionsManager.RemoveNsxConnection(infrastructureId);

            return Ok();
        }

        /// <summary>
        /// Builds the body shared by every TestConnection outcome; Message is null when no
        /// exception is passed, as on success.
        /// </summary>
        private NsxTestConnectionResultDto CreateTestConnectionResult(NsxTestConnectionStatus status, Exception exception = null)
        {
            return new NsxTestConnectionResultDto
            {
                Status = ModelToDtoConverter.ToDto(status),
                Message = exception?.Message
            };
        }
    }
}
