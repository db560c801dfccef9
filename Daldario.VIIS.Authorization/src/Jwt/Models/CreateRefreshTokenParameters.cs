/*
 * Session id that TokenService writes as the refresh token's only claim.
 */
namespace Daldario.VIIS.Authorization.Jwt.Models;

public class CreateRefreshTokenParameters
{
    public string SessionId { get; set; }
}
