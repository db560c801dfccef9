using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using Microsoft.AspNetCore.Http;

namespace webapi.Middleware;

/// <summary>
/// Preprocessing of the JSON requests (paths under /api/3.0 and the tenants report).
/// </summary>
public sealed class JsonViisPreprocessingMiddleware : ViisPreprocessingMiddlewareBase
{
  public JsonViisPreprocessingMiddleware(RequestDelegate next, IComponentLogger parentLogger)
    : base(next, parentLogger.CreateChildLogger(typeof(JsonViisPreprocessingMiddleware)), new JsonSerializer())
  {
  }
}
