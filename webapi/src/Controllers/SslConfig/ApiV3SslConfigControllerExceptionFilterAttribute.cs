/*
 * Passes the parent logger and its own type to ApiV3DefaultExceptionFilterAttribute, which does
 * all of this filter's handling.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.SslConfig;

public sealed class ApiV3SslConfigControllerExceptionFilterAttribute : ApiV3DefaultExceptionFilterAttribute
{
  public ApiV3SslConfigControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV3SslConfigControllerExceptionFilterAttribute))
  {
  }
}
