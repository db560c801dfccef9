namespace webapi.Middleware.Authentication.JWT.RefreshToken;

/// <summary>
/// Authentication by the JWT refresh token (RefreshToken header).
/// </summary>
public interface IViisJwtAuthenticationService : IViisAuthenticationService
{
}
