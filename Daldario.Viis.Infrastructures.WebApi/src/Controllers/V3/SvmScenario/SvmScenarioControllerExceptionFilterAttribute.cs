/*
 * Maps exceptions raised by the SVM scenario controller to HTTP error responses with specific
 * error codes. The logger is injected, and a child logger is created for this filter type. Lock
 * and duplicate conflicts become 409, and the two validation exceptions become 400. Anything else
 * becomes 500 without a specific error code.
 */
using AspNet.WebApi.Core.Extension.Json;
using Common.Exceptions;
using ErrorResponse;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using System;
using System.Net;
using System.Net.Http;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.SvmScenario;

[SvmManagementLogTarget]
public sealed class SvmScenarioControllerExceptionFilterAttribute : JsonViisExceptionFilterAttribute
{
    public SvmScenarioControllerExceptionFilterAttribute(IComponentLogger parentLogger) : base(parentLogger.CreateChildLogger(typeof(SvmScenarioControllerExceptionFilterAttribute)))
    {
    }

    /// <summary>
    /// Switch arms are tried in order, and the first type pattern that matches wins. Because these
    /// are type patterns, a subclass of a listed exception also maps to that arm.
    /// </summary>
    protected override HttpResponseMessage CreateErrorContent(Exception e) =>
        e switch
        {
            SvmLockedException => ErrorContent(HttpStatusCode.Conflict, ErrorCode.VIRINF_SvmLocked, e),
            SvmDuplicatedException => ErrorContent(HttpStatusCode.Conflict, ErrorCode.VIRINF_SvmDuplicated, e),
            MandatoryParameterIsNotSpecifiedException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.ERR_MandatoryParameterIsNotSpecified, e),
            InvalidParameterFormatException => ErrorContent(HttpStatusCode.BadRequest, ErrorCode.VIRINF_InvalidParameterFormat, e),
            _ => ErrorContent(HttpStatusCode.InternalServerError, e)
        };
}
