/*
 * Username and session id that TokenService writes into access token claims.
 */
namespace Daldario.VIIS.Authorization.Jwt.Models;

public class CreateAccessTokenParameters
{
    public string Username { get; set; }

    public string SessionId { get; set; }
}
