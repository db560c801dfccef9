/*
 * Bundles an access token, a refresh token and a session; each may be null.
 */
using WebApi.Dto.Session;

namespace WebApi.Dto.Token;

public class SessionTokensDto
{
    public AccessTokenDto? AccessToken { get; set; }

    public RefreshTokenDto? RefreshToken { get; set; }

    public SessionDto? Session { get; set; }
}
