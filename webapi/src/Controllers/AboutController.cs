/*
 * Serves a fixed description of the web API: its name, the product version, a product code, and
 * the supported API versions with their base paths. Callers in any of the listed roles may read
 * it.
 */
using AspNet.WebApi.Core.Extension;
using Daldario.VIIS.Authorization.Xml;
using Daldario.VIIS.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using Common;
using WebApi.Dto;

namespace webapi.Controllers
{
  [Route("api/about")]
  [ServiceFilter(typeof(ApiV1DefaultExceptionFilterAttribute))] 
  public class AboutController: ApiControllerBase
  {
    private readonly IComponentLogger _logger;
    
    public AboutController(IComponentLogger parentLogger)
    {
      _logger = parentLogger.CreateChildLogger(GetType());
    }

    [HttpGet]
    [AuthorizeRolesAttribute(
      "AllSchemesPolicy",
      new[] { "Admin", "ValuePublisher", "ValueConsumer", "Guest", "Multitenancy", "BoardManager", "MonitorManager", "StatisticPublisher" })]
    public IActionResult Get()
    {
      // JSON is kept only when one header value equals "application/json" exactly. A missing
      // header, or a combined value such as "application/json, text/plain", is rewritten to XML
      // before the result is negotiated.
      if (!Request.Headers.TryGetValue("Accept", out var acceptHeader) || 
          !acceptHeader.Contains("application/json"))
      {
        Request.Headers["Accept"] = "application/xml";
      }
      
      _logger.Trace("AboutController.Get called");

      return Ok(ApiAboutDto);
    }
    
    /// <summary>
    /// Built once, on first use of the class, so the version string is read a single time per
    /// process.
    /// </summary>
    private readonly static WebApi.Dto.ApiAboutDto ApiAboutDto =
      new WebApi.Dto.ApiAboutDto()
      {
        Name = "Daldario Virtual Infrastructure Integration Server",
        Version = Utils.GetProductVersion().ToString(),
        Product = "KSVLA",
        SupportedApi = new WebApi.Dto.ApiAboutSupportedVersionDto[]
        {
          new WebApi.Dto.ApiAboutSupportedVersionDto { Version = "1.0", Location = "/api/1.0" },
          new WebApi.Dto.ApiAboutSupportedVersionDto { Version = "2.0", Location = "/api/2.0" },
          new WebApi.Dto.ApiAboutSupportedVersionDto { Version = "3.0", Location = "/api/3.0" }
        }
      };
  }
}
