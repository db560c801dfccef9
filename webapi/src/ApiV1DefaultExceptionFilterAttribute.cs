using System;
using System.Net;
using System.Net.Http;
using AspNet.WebApi.Core.Extension.Xml;
using Common.Exceptions;
using Daldario.VIIS.Logging;
using ErrorResponse;

namespace webapi;

/// <summary>
/// Exception filter of the XML (V1 and V2) controllers: a request's own faults are answered 400, anything
/// else 500. The filters of single areas derive from it.
/// </summary>
public class ApiV1DefaultExceptionFilterAttribute : XmlViisExceptionFilterAttribute
{
  public ApiV1DefaultExceptionFilterAttribute(IComponentLogger parentLogger)
    : this(parentLogger, typeof(ApiV1DefaultExceptionFilterAttribute))
  {
  }

  protected ApiV1DefaultExceptionFilterAttribute(IComponentLogger parentLogger, Type filterType)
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
