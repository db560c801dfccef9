/*
 * Keeps the V3 default's JSON mapping of faults to 400 or 500, logging under a child logger
 * created for this type.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.MultiTenancy;

public sealed class ApiV3VirtualizationMultiTenancyControllerExceptionFilterAttribute : ApiV3DefaultExceptionFilterAttribute
{
  public ApiV3VirtualizationMultiTenancyControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV3VirtualizationMultiTenancyControllerExceptionFilterAttribute))
  {
  }
}
