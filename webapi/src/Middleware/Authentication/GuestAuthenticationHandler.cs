using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace webapi.Middleware.Authentication;

/// <summary>
/// The guest scheme, last in every policy.
/// </summary>
public sealed class GuestAuthenticationHandler(
  IOptionsMonitor<AuthenticationSchemeOptions> options,
  ILoggerFactory logger,
  UrlEncoder encoder,
  IViisGuestAuthenticationService viisAuthenticationService)
  : ViisAuthenticationHandler(options, logger, encoder, viisAuthenticationService);
