/*
 * Each derived scheme supplies only its service, and this base decides the result. A later scheme
 * in a policy sees the principal that an earlier scheme stored and returns NoResult. A scheme
 * whose service rejects the caller returns Fail, and forbidden responses become 401.
 */
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Common.ErrorHandling;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace webapi.Middleware.Authentication;

/// <summary>
/// Authenticates the request by one <see cref="IViisAuthenticationService"/>, unless a scheme before it already
/// did: the schemes of a policy run in turn, and the first that succeeds sets the request's user.
/// </summary>
public abstract class ViisAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
  protected readonly IViisAuthenticationService ViisAuthenticationService;

  protected ViisAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IViisAuthenticationService viisAuthenticationService)
    : base(options, logger, encoder)
  {
    Invariant.IsNotNull(viisAuthenticationService);
    ViisAuthenticationService = viisAuthenticationService;
  }

  protected override async Task HandleForbiddenAsync(AuthenticationProperties properties)
  {
    await base.HandleForbiddenAsync(properties);
    // This runs after the base call, so the 401 replaces the 403 that the base sets.
    Response.StatusCode = StatusCodes.Status401Unauthorized;
  }

  protected override Task<AuthenticateResult> HandleAuthenticateAsync()
  {
    // Either condition stops here, so a principal that has a name counts as signed in even when it
    // is not authenticated.
    if (Request.HttpContext.User.Identity?.IsAuthenticated == true ||
        !string.IsNullOrWhiteSpace(Request.HttpContext.User.Identity?.Name))
    {
      return Task.FromResult(AuthenticateResult.NoResult());
    }

    if (ViisAuthenticationService.Authenticate(Request.HttpContext, out var user))
    {
      var ticket = ViisAuthenticationService.CreateAuthenticationTicket(user, Scheme.Name);
      // Storing the principal on the context makes the later schemes of the policy return NoResult
      // instead of authenticating again.
      Request.HttpContext.User = ticket.Principal;
      return Task.FromResult(AuthenticateResult.Success(ticket));
    }

    return Task.FromResult(AuthenticateResult.Fail("Not authenticated"));
  }
}
