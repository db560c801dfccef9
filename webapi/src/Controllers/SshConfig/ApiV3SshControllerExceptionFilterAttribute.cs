/*
 * Passes the parent logger and its own type to ApiV3DefaultExceptionFilterAttribute, which does
 * all of this filter's handling.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.SshConfig;

public sealed class ApiV3SshControllerExceptionFilterAttribute : ApiV3DefaultExceptionFilterAttribute
{
  public ApiV3SshControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV3SshControllerExceptionFilterAttribute))
  {
  }
}
