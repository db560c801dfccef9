/*
 * Groups an access token, a refresh token and a Session object that are returned together.
 */
using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Jwt.Models;

public class SessionTokens
{
    public AccessToken AccessToken { get; set; }

    public RefreshToken RefreshToken { get; set; }

    public Session Session { get; set; }
}
