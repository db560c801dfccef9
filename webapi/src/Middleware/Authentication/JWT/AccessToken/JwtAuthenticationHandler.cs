/*
 * Authenticates requests for its scheme by delegating to the injected JWT authentication service.
 * HandleAuthenticateAsync is fully overridden, so the base bearer handler's own token validation
 * is not used. On success the principal is written straight onto the request's User. Challenges
 * add a Bearer WWW-Authenticate header, and forbidden responses are reported as 401.
 */
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Common;
using Common.ErrorHandling;
using Daldario.VIIS.Authorization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace webapi.Middleware.Authentication.JWT.AccessToken
{
  public class JwtAuthenticationHandler: JwtBearerHandler
  {
    private readonly IViisAuthenticationService _viisAuthenticationService;

    public JwtAuthenticationHandler(
      IOptionsMonitor<JwtBearerOptions> options,
      UrlEncoder encoder,
      ILoggerFactory logger,
      ISystemClock clock,
      IViisJwtAuthenticationService viisAuthenticationService)
      : base(options, logger, encoder, clock)
    {
      Invariant.IsNotNull(viisAuthenticationService);
      _viisAuthenticationService = viisAuthenticationService;
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
      Response.Headers.Append(HeaderNames.WWWAuthenticate, "Bearer");
      return base.HandleChallengeAsync(properties);
    }

    protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
      await base.HandleForbiddenAsync(properties);
      // The base sets 403 first. Overwriting it afterwards makes a forbidden result look like an
      // authentication failure.
      Response.StatusCode = StatusCodes.Status401Unauthorized;
    }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
      // If an earlier scheme has already set an authenticated or named identity, this handler
      // steps aside with NoResult rather than replace it.
      if (Request.HttpContext.User.Identity?.IsAuthenticated == true ||
          !string.IsNullOrWhiteSpace(Request.HttpContext.User.Identity?.Name))
      {
        return Task.FromResult(AuthenticateResult.NoResult());
      }

      if (_viisAuthenticationService.Authenticate(Request.HttpContext, out var user))
      {
        var ticket = _viisAuthenticationService.CreateAuthenticationTicket(user, Scheme.Name);
        // User is set here as well as in the ticket. Later handlers in the same request then hit
        // the check above and skip.
        Request.HttpContext.User = ticket.Principal;
        var successResult = AuthenticateResult.Success(ticket);
        return Task.FromResult(successResult);
      }

      return Task.FromResult(AuthenticateResult.Fail("Not authenticated"));
    }
  }
}
