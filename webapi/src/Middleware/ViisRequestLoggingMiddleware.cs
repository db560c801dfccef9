using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;
using HttpUtilities;
using Microsoft.AspNetCore.Http;

namespace webapi.Middleware;

/// <summary>
/// Logs each request with its answer once the rest of the pipeline, which sets the request id and client IP,
/// has handled it.
/// </summary>
public sealed class ViisRequestLoggingMiddleware
{
  private readonly RequestDelegate _next;
  private readonly IComponentLogger _logger;

  public ViisRequestLoggingMiddleware(RequestDelegate next, IComponentLogger parentLogger)
  {
    _next = next;
    _logger = parentLogger.CreateChildLogger(typeof(ViisRequestLoggingMiddleware));
  }

  public async Task InvokeAsync(HttpContext context)
  {
    var stopwatch = Stopwatch.StartNew();
    await _next(context);
    _logger.Debug($"Request {context.PropertyGetRequestId()}: {context.Request.Method} {context.Request.Path} " +
                  $"from '{context.PropertyGetClientIp()}' answered {context.Response.StatusCode} in {stopwatch.ElapsedMilliseconds} ms");
  }
}
