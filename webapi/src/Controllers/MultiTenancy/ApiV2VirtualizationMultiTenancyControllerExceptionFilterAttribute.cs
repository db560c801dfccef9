/*
 * Uses the XML default's mapping of faults to 400 or 500, which serves V1 and V2 alike, logging
 * under a child logger created for this type.
 */
using Daldario.VIIS.Logging;

namespace webapi.Controllers.MultiTenancy;

public sealed class ApiV2VirtualizationMultiTenancyControllerExceptionFilterAttribute : ApiV1DefaultExceptionFilterAttribute
{
  public ApiV2VirtualizationMultiTenancyControllerExceptionFilterAttribute(IComponentLogger parentLogger)
    : base(parentLogger, typeof(ApiV2VirtualizationMultiTenancyControllerExceptionFilterAttribute))
  {
  }
}
