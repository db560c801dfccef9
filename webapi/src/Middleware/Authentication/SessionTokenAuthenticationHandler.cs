using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace webapi.Middleware.Authentication;

/// <summary>
/// The session scheme (SESSION_ID).
/// </summary>
public sealed class SessionTokenAuthenticationHandler(
  IOptionsMonitor<AuthenticationSchemeOptions> options,
  ILoggerFactory logger,
  UrlEncoder encoder,
  IViisSessionTokenAuthenticationService viisAuthenticationService)
  : ViisAuthenticationHandler(options, logger, encoder, viisAuthenticationService);
