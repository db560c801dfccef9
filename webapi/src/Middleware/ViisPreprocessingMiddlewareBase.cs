using System;
using System.Net;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using ErrorResponse;
using HttpUtilities;
using Microsoft.AspNetCore.Http;

namespace webapi.Middleware;

/// <summary>
/// Puts the request id, the client IP and the session cookie rule into the request before authentication.
/// Exactly one preprocessing middleware runs for a request (by its path), as each value may be put once.
/// An exception that no filter handled is answered 500 with an error body in the middleware's format.
/// </summary>
public abstract class ViisPreprocessingMiddlewareBase
{
  private readonly RequestDelegate _next;
  private readonly IComponentLogger _logger;
  private readonly ISerializer _serializer;

  protected ViisPreprocessingMiddlewareBase(RequestDelegate next, IComponentLogger logger, ISerializer serializer)
  {
    _next = next;
    _logger = logger;
    _serializer = serializer;
  }

  public async Task InvokeAsync(HttpContext context)
  {
    context.PropertyPutRequestId();
    context.PropertyPutClientIp(_logger);
    context.PropertyPutIgnoreSessionCookie();
    try
    {
      await _next(context);
    }
    catch (Exception ex) when (!context.Response.HasStarted)
    {
      _logger.Error(ex, $"Request {context.PropertyGetRequestId()} failed");
      using var content = _serializer.SerializeToHttpContent(
        ErrorResponseHelper.CreateErrorDto(ex, HttpStatusCode.InternalServerError));
      context.Response.StatusCode = StatusCodes.Status500InternalServerError;
      context.Response.ContentType = content.Headers.ContentType?.ToString();
      await content.CopyToAsync(context.Response.Body);
    }
  }
}
