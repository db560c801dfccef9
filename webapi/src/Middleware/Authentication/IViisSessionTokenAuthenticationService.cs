namespace webapi.Middleware.Authentication;

/// <summary>
/// Authentication by the session cookie that an earlier authentication set.
/// </summary>
public interface IViisSessionTokenAuthenticationService : IViisAuthenticationService
{
}
