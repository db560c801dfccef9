using System;
using System.Net;
using System.Net.Http;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;

namespace webapi.Controllers.Tasks;

/// <summary>
/// XML counterpart of <see cref="ApiV3TasksControllerExceptionFilterAttribute"/>: a missing task is answered 404,
/// any other fault as <see cref="ApiV1DefaultExceptionFilterAttribute"/> answers it.
/// </summary>
public sealed class ApiV2TasksControllerExceptionFilterAttribute : ApiV1DefaultExceptionFilterAttribute
{
  public ApiV2TasksControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV2TasksControllerExceptionFilterAttribute))
  {
  }

  protected override HttpResponseMessage CreateErrorContent(Exception ex)
  {
    return ex is TaskNotFoundException
      ? ErrorContent(HttpStatusCode.NotFound, ex)
      : base.CreateErrorContent(ex);
  }
}
