/*
 * Passes the parent logger and its own type to ApiV1DefaultExceptionFilterAttribute, which does
 * all of this filter's handling.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.SslConfig;

public sealed class ApiV1SslConfigControllerExceptionFilterAttribute : ApiV1DefaultExceptionFilterAttribute
{
  public ApiV1SslConfigControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV1SslConfigControllerExceptionFilterAttribute))
  {
  }
}
