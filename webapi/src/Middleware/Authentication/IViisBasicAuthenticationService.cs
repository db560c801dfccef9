namespace webapi.Middleware.Authentication;

/// <summary>
/// Authentication by the Basic scheme (user name and password).
/// </summary>
public interface IViisBasicAuthenticationService : IViisAuthenticationService
{
}
