/*
 * Turns exceptions from the threats controller into HTTP error responses by matching the
 * exception's type from the top case down. It has no NSX connection case and does not override
 * LogException, so the base filter handles logging.
 */
using System;
using Common.Exceptions;

using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Virtualization.Models.Exceptions;

using Microsoft.AspNetCore.Mvc.Filters;

using System.Net;
using System.Net.Http;

using ErrorResponse;

using AspNet.WebApi.Core.Extension.Xml;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Threats;

/// <summary>
/// Фильтр исключений, специфичный для контроллера <see cref="ApiV1ThreatsController"/>.
/// </summary>
/// <param name="parentLogger">Родительский логгер.</param>
public sealed class ApiV1ThreatsControllerExceptionFilterAttribute(
    IComponentLogger parentLogger) : XmlViisExceptionFilterAttribute(
    parentLogger.CreateChildLogger(typeof(ApiV1ThreatsControllerExceptionFilterAttribute)))
{
    protected override HttpResponseMessage CreateErrorContent(Exception e)
    {
        switch (e)
        {
            // A missing infrastructure gives 404 with an infrastructure-specific error code.
            case InfrastructureNotFoundException:
                return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InfrastructureNotFound, e);
            // These parameter, handler and virtualization failures all give 400 without a specific
            // error code.
            case MandatoryParameterIsNotSpecifiedException:
            case InvalidParameterFormatException:
            case HandlerException:
            case VirtualizationException:
                return ErrorContent(HttpStatusCode.BadRequest, e);
            // Any other exception type gives 500.
            default:
                return ErrorContent(HttpStatusCode.InternalServerError, e);
        }
    }
}
