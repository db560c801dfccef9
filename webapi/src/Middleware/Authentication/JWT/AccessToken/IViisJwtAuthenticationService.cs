namespace webapi.Middleware.Authentication.JWT.AccessToken;

/// <summary>
/// Authentication by the JWT access token (Bearer).
/// </summary>
public interface IViisJwtAuthenticationService : IViisAuthenticationService
{
}
