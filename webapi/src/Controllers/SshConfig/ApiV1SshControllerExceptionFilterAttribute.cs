/*
 * Keeps the XML default's mapping of faults to 400 or 500, logging under a child logger created
 * for this type.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.SshConfig;

public sealed class ApiV1SshControllerExceptionFilterAttribute : ApiV1DefaultExceptionFilterAttribute
{
  public ApiV1SshControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV1SshControllerExceptionFilterAttribute))
  {
  }
}
