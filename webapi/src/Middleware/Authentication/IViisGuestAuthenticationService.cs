namespace webapi.Middleware.Authentication;

/// <summary>
/// Authentication of anonymous callers as the guest.
/// </summary>
public interface IViisGuestAuthenticationService : IViisAuthenticationService
{
}
