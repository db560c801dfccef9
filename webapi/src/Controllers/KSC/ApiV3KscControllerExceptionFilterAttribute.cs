/*
 * Keeps the V3 default's JSON mapping of faults to 400 or 500, logging under a child logger
 * created for this type.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.KSC;

public sealed class ApiV3KscControllerExceptionFilterAttribute : ApiV3DefaultExceptionFilterAttribute
{
  public ApiV3KscControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV3KscControllerExceptionFilterAttribute))
  {
  }
}
