/*
 * Claim type names; SessionId is written into both token types.
 */
namespace Daldario.VIIS.Authorization.Jwt;

public static class TokenClaimConstants
{
    public const string SessionId = "SessionId";

    public const string IpAddress = "IpAddress";
}
