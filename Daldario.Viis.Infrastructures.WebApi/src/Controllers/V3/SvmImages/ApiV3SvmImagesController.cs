using AspNet.WebApi.Core.Extension.Json;
using Common.Exceptions;
using ErrorResponse;
using System.Net;
using Daldario.VIIS.Authorization.Json;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Viis.Infrastructures.Dto.Image;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Microsoft.AspNetCore.Mvc;
using Daldario.Viis.Infrastructures.Dto;
using Daldario.Viis.Tasks.Dto.Converters;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmImages
{
        /// <summary>
        /// Filter to handle errors of ApiV3SvmImagesController errors
        /// </summary>
        [SvmManagementLogTarget]
        public sealed class ApiV3SvmImagesControllerExceptionFilterAttribute : JsonViisExceptionFilterAttribute
        {
            /// <summary>
            /// ApiV3SvmImagesControllerExceptionFilterAttribute constructor.
            /// </summary>
            /// <param name="parentLogger"><see cref="IComponentLogger"/>.</param>
            public ApiV3SvmImagesControllerExceptionFilterAttribute(IComponentLogger parentLogger)
                : base(parentLogger.CreateChildLogger(typeof(ApiV3SvmImagesControllerExceptionFilterAttribute)))
            {
            }

            /// <inheritdoc />
            protected override HttpResponseMessage CreateErrorContent(Exception e)
            {
                // The switch has no null arm, so every exception that matches no earlier arm,
                // including unexpected ones, becomes a 500 response.
                return e switch
                {
                    SvmImageRegistrationException registrationException
                        => ErrorContent(HttpStatusCode.BadRequest, registrationException.RegistrationErrorCode, registrationException),
                    SvmImageNotFoundException
                        => ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_SvmImageNotFound, e),
                    MandatoryParameterIsNotSpecifiedException
                        => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.ERR_MandatoryParameterIsNotSpecified, e),
                    InvalidParameterFormatException
                        => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InvalidParameterFormat, e),
                    HandlerException handlerException
                        => ErrorContent(HttpStatusCode.BadRequest, handlerException.Code, handlerException),
                    _ => ErrorContent(HttpStatusCode.InternalServerError, e),
                };
            }
        }

        /// <summary>
        /// Validation methods for SvmImagesControllerDto
        /// </summary>
        [SvmManagementLogTarget]
        public static class SvmImagesControllerDtoValidator
        {
            /// <summary>
            /// Is exceptionless check for ScenarioDTO in order to be valid
            /// </summary>
            /// <param name="dto">Svm Image Registration DTO</param>
            /// <param name="logger">Logger</param>
            /// <exception cref="MandatoryParameterIsNotSpecifiedException"> Throws when ManifestUrl or RegisterForHypervisors are not specified</exception>
            /// <exception cref="InvalidParameterFormatException"> Throws hypervisor type is not specified in RegisterForHypervisors</exception>
            public static void ThrowIfInvalidRegisterSvmImageRequestDto(RegisterSvmImageRequestDto? dto, IComponentLogger logger)
            {
                // A missing or unreadable body binds to null and is reported as an incorrect
                // request rather than as a missing field.
                if (dto == null)
                {
                    throw new HandlerException(ErrorCode.ERR_CanNotParseRequestBody);
                }

                // Only null and empty are rejected; a whitespace-only manifest URL passes this
                // check.
                if (string.IsNullOrEmpty(dto.ManifestUrl))
                {
                    logger.Info("Mandatory svm image path is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(RegisterSvmImageRequestDto.ManifestUrl));
                }

                // At least one target hypervisor is required; an empty array is treated the same
                // as an absent one.
                if (dto.RegisterForHypervisors == null || !dto.RegisterForHypervisors.Any())
                {
                    logger.Info("Mandatory list of hypervisors is not specified");
                    throw new MandatoryParameterIsNotSpecifiedException(nameof(RegisterSvmImageRequestDto.RegisterForHypervisors));
                }

                // The loop body throws on its first pass, so it only reports the first hypervisor
                // whose type the converter cannot map, and nothing is collected.
                foreach (var registerForHypervisor in dto.RegisterForHypervisors.Where(registerForHypervisor =>
                         DtoToModelConverter.TryGetInfrastructureType(registerForHypervisor.Type, out _) == false))
                {
                    logger.Info("Svm image hypervisor type is invalid");
                    throw new InvalidParameterFormatException("Hypervisor type", "Hypervisor type must be valid");
                }
            }
        }

        /// <summary>
        /// Controller for managing Svm images
        /// </summary>
        [Route("api/3.0/management/deployment/svm/images")]
        [ServiceFilter(typeof(ApiV3SvmImagesControllerExceptionFilterAttribute))]
        [SvmManagementLogTarget]
        public class ApiV3SvmImagesController : JsonBasedApiController
        {
            private readonly ISvmImageManager _svmImageManager;
            private readonly IComponentLogger _logger;

            /// <summary>
            /// ApiV3SvmImagesController constructor.
            /// </summary>
            /// <param name="parentComponentLogger">Parent Logger <see cref="IComponentLogger"/>.</param>
            /// <param name="svmImageManager">Svm Image Manager.</param>
            public ApiV3SvmImagesController(
                IComponentLogger parentComponentLogger,
                ISvmImageManager svmImageManager)
            {
                _logger = parentComponentLogger.CreateChildLogger(GetType());
                _svmImageManager = svmImageManager;
            }

            /// <summary>
            /// Register svm image with svm manifest in repository
            /// </summary>
            /// <param name="svmImageCheckDto"> Svm Manifest Dto</param>
            /// <remarks>
            /// Sample request: POST /api/3.0/management/deployment/svm/images
            /// <br/><br/>
            /// ```json
            /// {
            ///   "registerForHypervisors": [
            ///     {
            ///       "type": 5
            ///     },
            ///   ],
            ///   "manifestUrl": "path/svm_image.json",
            /// }
            /// ```
            /// <br/>
            /// Here,
            /// <br/>
            /// Type - infrastructure type which svm will be applied to.
            /// <br/><br/>
            /// ManifestUrl - the path to svm manifest file.
            /// </remarks>
            /// <returns> 202 Accepted, indicates that server has accepted svm image registration task </returns>
            /// <exception cref="MandatoryParameterIsNotSpecifiedException"> Throws when ManifestUrl or RegisterForHypervisors are not specified</exception>
            /// <exception cref="InvalidParameterFormatException"> Throws hypervisor type is not specified in RegisterForHypervisors</exception>
            /// <exception cref="SvmImageRegistrationException"> Throws when save image to db failed</exception>
            [HttpPost]
            [Route("register/manifest")]
            [AuthorizeRolesAttribute("V3AuthPolicy", roles: "Admin")]
            public IActionResult RegisterSvmImage([FromBody] RegisterSvmImageRequestDto? svmImageCheckDto)
            {
                // Request validation is left to the converter, which receives the logger; this
                // action does no checks of its own.
                var managerRequest = DtoToModelConverter.ToModel(svmImageCheckDto, _logger);
                var result = _svmImageManager.RegisterSvmImage(managerRequest);
                // 202 is returned because registration runs as a task; the body describes that
                // task, not a finished image.
                return Accepted(ModelToDtoConverter.ToDto(result));
            }

            /// <summary>
            /// Validate svm image of given manifest in repository
            /// </summary>
            /// <param name="imageId">Svm Image Id</param>
            /// <returns>202 Accepted, indicates that server has accepted svm image validation task</returns>
            /// <exception cref="MandatoryParameterIsNotSpecifiedException">Throws when ImageId is not specified</exception>
            /// <exception cref="InvalidParameterFormatException">Throws when ImageId is not valid</exception>
            /// <exception cref="SvmImageNotFoundException">Throws when Svm Image with given ImageId is not found.</exception>
            [HttpPut]
            [Route("{imageId}/validate")]
            [AuthorizeRolesAttribute("V3AuthPolicy", roles: "Admin")]
            public IActionResult ValidateSvmImage([FromRoute] string imageId)
            {
                // The image id is passed on as a raw string; the manager checks its presence, its
                // format and that the image exists.
                var result = _svmImageManager.ValidateImage(imageId);
                return Accepted(DtoConverter.ToDto(result));
            }

            /// <summary>
            /// Get Svm Image information
            /// </summary>
            /// <param name="imageId">Svm Image Id</param>
            /// <returns>200 OK, indicates that server received request and successfully handled it</returns>
            /// <exception cref="MandatoryParameterIsNotSpecifiedException">Throws when ImageId is not specified</exception>
            /// <exception cref="InvalidParameterFormatException">Throws when ImageId is not valid</exception>
            /// <exception cref="SvmImageNotFoundException">Throws when Svm Image with given ImageId is not found.</exception>
            [HttpGet]
            [Route("{imageId}")]
            [AuthorizeRolesAttribute("V3AuthPolicy", roles: "Admin")]
            public IActionResult GetSvmImage([FromRoute] string imageId)
            {
                var result = _svmImageManager.GetSvmImageInfo(imageId);
                return Ok(ModelToDtoConverter.ToDto(result));
            }

            /// <summary>
            /// Get All Svm Image Information
            /// </summary>
            /// <returns>200 OK, indicates that server received request and successfully handled it</returns>
            [HttpGet]
            [AuthorizeRolesAttribute("V3AuthPolicy", roles: "Admin")]
            public IActionResult GetAllSvmImages()
            {
                var result = _svmImageManager.GetAllSvmImages();
                return Ok(ModelToDtoConverter.ToDto(result));
            }

            /// <summary>
            /// Delete Svm Image
            /// </summary>
            /// <param name="imageId">Svm Image Id</param>
            /// <returns>202 Accepted, indicates that server has accepted svm image deleting task</returns>
            /// <exception cref="MandatoryParameterIsNotSpecifiedException">Throws when ImageId is not specified</exception>
            /// <exception cref="InvalidParameterFormatException">Throws when ImageId is not valid</exception>
            /// <exception cref="SvmImageNotFoundException">Throws when Svm Image with given ImageId is not found.</exception>
            [HttpDelete]
            [Route("{imageId}")]
            [AuthorizeRolesAttribute("V3AuthPolicy", roles: "Admin")]
            public IActionResult DeleteSvmImage([FromRoute] string imageId)
            {
                // No body is returned; deletion is only accepted here, and a missing image is
                // reported by the manager as SvmImageNotFoundException, which the filter maps to
                // 404.
                _svmImageManager.DeleteSvmImage(imageId);
                return Accepted();
            }
        }
}
