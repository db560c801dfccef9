/*
 * Upper bounds in minutes that TokenService enforces on configured token lifetimes.
 */
namespace Daldario.VIIS.Authorization.Jwt;

public static class TokenLifetimeConstants
{
    public const int MaxAccessTokenLifetimeInMinutes = 1440; // 1 day

    public const int MaxRefreshTokenLifetimeInMinutes = 14400; // 10 days
}
