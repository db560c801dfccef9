using System;
using System.Net;
using System.Net.Http;
using AspNet.WebApi.Core.Extension.Json;
using Common.Exceptions;
using Daldario.VIIS.Logging;
using ErrorResponse;

namespace webapi;

/// <summary>
/// Exception filter of the JSON (V3) controllers: a request's own faults are answered 400, anything
/// else 500. The filters of single areas derive from it.
/// </summary>
public class ApiV3DefaultExceptionFilterAttribute : JsonViisExceptionFilterAttribute
{
  public ApiV3DefaultExceptionFilterAttribute(IComponentLogger parentLogger)
    : this(parentLogger, typeof(ApiV3DefaultExceptionFilterAttribute))
  {
  }

  protected ApiV3DefaultExceptionFilterAttribute(IComponentLogger parentLogger, Type filterType)
    : base(parentLogger.CreateChildLogger(filterType))
  {
  }

  protected override HttpResponseMessage CreateErrorContent(Exception ex)
  {
    return ex switch
    {
      HandlerException handlerEx => ErrorContent(HttpStatusCode.BadRequest, handlerEx.Code, handlerEx),
      MandatoryParameterIsNotSpecifiedException or InvalidParameterFormatException => ErrorContent(HttpStatusCode.BadRequest, ex),

      _ => ErrorContent(HttpStatusCode.InternalServerError, ex),
    };
  }
}
