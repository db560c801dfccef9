using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using Microsoft.AspNetCore.Http;

namespace webapi.Middleware;

/// <summary>
/// Preprocessing of the XML requests (all paths but the JSON ones).
/// </summary>
public sealed class XmlViisPreprocessingMiddleware : ViisPreprocessingMiddlewareBase
{
  public XmlViisPreprocessingMiddleware(RequestDelegate next, IComponentLogger parentLogger)
    : base(next, parentLogger.CreateChildLogger(typeof(XmlViisPreprocessingMiddleware)), new XmlSerializer())
  {
  }
}
