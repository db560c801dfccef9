using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace webapi.Middleware.Authentication;

/// <summary>
/// The Basic scheme; a user it authenticates gets a session cookie for the requests that follow.
/// </summary>
public sealed class BasicAuthenticationHandler(
  IOptionsMonitor<AuthenticationSchemeOptions> options,
  ILoggerFactory logger,
  UrlEncoder encoder,
  IViisBasicAuthenticationService viisAuthenticationService)
  : ViisAuthenticationHandler(options, logger, encoder, viisAuthenticationService)
{
  protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
  {
    var result = await base.HandleAuthenticateAsync();
    if (result.Succeeded)
    {
      ViisAuthenticationService.SetCookie(result.Ticket);
    }

    return result;
  }
}
