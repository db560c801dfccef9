/*
 * Turns exceptions into HTTP error responses through the base filter's ErrorContent, logging
 * through a child logger created for this type.
 */
using AspNet.WebApi.Core.Extension.Json;
using Daldario.VIIS.Logging;
using System.Net;
using System;
using System.Net.Http;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging.Filters.Attributes;

namespace webapi.Controllers.Tasks;

[SvmManagementLogTarget]
[ServiceLogTarget]
public sealed class ApiV3TasksControllerExceptionFilterAttribute: JsonViisExceptionFilterAttribute
{
  public ApiV3TasksControllerExceptionFilterAttribute(IComponentLogger parentLogger):
    base(parentLogger.CreateChildLogger(typeof(ApiV3TasksControllerExceptionFilterAttribute)))
  {
  }
  
  protected override HttpResponseMessage CreateErrorContent(Exception ex)
  {
    // A missing task gives 404. Every other exception type, including ones unrelated to tasks,
    // falls through to 500.
    return ex switch
    {
      TaskNotFoundException => ErrorContent(HttpStatusCode.NotFound, ex),
      
      _ => ErrorContent(HttpStatusCode.InternalServerError, ex),
    };
  }
}
