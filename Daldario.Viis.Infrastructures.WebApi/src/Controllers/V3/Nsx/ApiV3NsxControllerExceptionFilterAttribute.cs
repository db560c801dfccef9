/*
 * Maps exceptions thrown by ApiV3NsxController actions to HTTP error responses with service error
 * codes, building on JsonViisExceptionFilterAttribute. Missing infrastructures and missing NSX
 * connections become 404, validation and NSX state errors become 400, and anything unrecognized
 * becomes 500. Logging is suppressed for missing NSX connections, and all other exceptions are
 * logged by the base class.
 */
using System;
using System.Net;
using System.Net.Http;
using AspNet.WebApi.Core.Extension.Json;
using ErrorResponse;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.VIIS.Logging;
using Microsoft.AspNetCore.Mvc.Filters;
using HandlerException = ErrorResponse.HandlerException;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Nsx
{
    public sealed class ApiV3NsxControllerExceptionFilterAttribute : JsonViisExceptionFilterAttribute
    {
        public ApiV3NsxControllerExceptionFilterAttribute(IComponentLogger parentLogger) : base(parentLogger.CreateChildLogger(typeof(ApiV3NsxControllerExceptionFilterAttribute)))
        {
        }

        /// <summary>
        /// Cases are tested top to bottom and the first matching type wins, so a subclass must
        /// appear before its base type to get its own mapping. HandlerException keeps the code it
        /// was raised with, such as the request-body parse error from the validators.
        /// VirtualizationException is sent without a service-specific code.
        /// </summary>
        protected override HttpResponseMessage CreateErrorContent(Exception ex)
        {
            switch (ex)
            {
                case InfrastructureNotFoundException notFoundException:
                    return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InfrastructureNotFound, notFoundException);

                case Common.Exceptions.MandatoryParameterIsNotSpecifiedException mandatoryEx:
                    return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.ERR_MandatoryParameterIsNotSpecified, mandatoryEx);

                case Common.Exceptions.InvalidParameterFormatException invalidParam:
                    return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InvalidParameterFormat, invalidParam);

                case NsxConnectionNotFoundException notFoundEx:
                    return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRNSX_ConnectionNotFound, notFoundEx);

                case NsxNotConnectedException connectedEx:
                    return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRNSX_NotConnected, connectedEx);

                case NsxInfrastructureNotSupportedException notSupportedException:
                    return ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRNSX_NotSupportedByInfrastructure, notSupportedException);

                case HandlerException handlerEx:
                    return ErrorContent(HttpStatusCode.BadRequest, handlerEx.Code, handlerEx);

                case Virtualization.Models.Exceptions.VirtualizationException virtualizationEx:
                    return ErrorContent(HttpStatusCode.BadRequest, virtualizationEx);

                default:
                    return ErrorContent(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Only logging is skipped here; this method does not change which response
        /// CreateErrorContent produces.
        /// </summary>
        protected override void LogException(ExceptionContext context)
        {
            if (context.Exception is NsxConnectionNotFoundException)
            {
                return;
            }

            base.LogException(context);
        }
    }
}
