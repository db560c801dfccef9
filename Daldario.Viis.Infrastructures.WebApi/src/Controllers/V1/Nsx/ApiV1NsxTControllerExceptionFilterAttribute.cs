/*
 * Turns exceptions from the NSX-T controller into HTTP error responses and decides which ones get
 * logged. CreateErrorContent matches the exception's type from the top case down, and LogException
 * skips only the missing NSX connection case.
 */
using System;
using AspNet.WebApi.Core.Extension.Xml;
using Common.Exceptions;

using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Virtualization.Models.Exceptions;

using Microsoft.AspNetCore.Mvc.Filters;

using Daldario.VIIS.Logging;
using System.Net;
using System.Net.Http;
using ErrorResponse;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Nsx;

/// <summary>
/// Фильтр исключений, специфичный для контроллера <see cref="ApiV1NsxTController"/>.
/// </summary>
/// <param name="parentLogger">Родительский логгер.</param>
public sealed class ApiV1NsxTControllerExceptionFilterAttribute(
    IComponentLogger parentLogger) : XmlViisExceptionFilterAttribute(
    parentLogger.CreateChildLogger(typeof(ApiV1NsxTControllerExceptionFilterAttribute)))
{
    protected override HttpResponseMessage CreateErrorContent(Exception ex)
    {
        switch (ex)
        {
            // Both not-found cases give 404 but carry different error codes, so a client can tell
            // a missing infrastructure from a missing NSX-T connection.
            case InfrastructureNotFoundException:
                return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRINF_InfrastructureNotFound, ex);
            case NsxConnectionNotFoundException:
                return ErrorContent(HttpStatusCode.NotFound, ErrorCode.VIRNSXT_ConnectionNotFound, ex);
            // These parameter, handler and virtualization failures all give 400 without a specific
            // error code.
            case InvalidParameterFormatException:
            case MandatoryParameterIsNotSpecifiedException:
            case HandlerException:
            case VirtualizationException:
                return ErrorContent(HttpStatusCode.BadRequest, ex);
            default:
                return ErrorContent(HttpStatusCode.InternalServerError, ex);
        }
    }

    /// <summary>
    /// GET and DELETE throw NsxConnectionNotFoundException when no NSX-T connection exists or the
    /// stored one is another NSX type; only the log entry is skipped for it.
    /// </summary>
    protected override void LogException(ExceptionContext context)
    {
        // Отсутствие соединения с NSX не считается ошибкой и не логируется.
        if (context.Exception is NsxConnectionNotFoundException)
        {
            return;
        }

        base.LogException(context);
    }
}
