/*
 * Constant policy names, so code that registers or requires a policy refers to one shared
 * identifier instead of repeating the string.
 */
namespace Daldario.VIIS.Authorization;

/// <summary>
/// Список политик аутентификации
/// </summary>
public static class AuthPolicies
{
    public const string V1Auth = "V1AuthPolicy";

    public const string V1AuthNoSessionCookie = "V1AuthNoSessionCookiePolicy";

    public const string V3Auth = "V3AuthPolicy";

    public const string RefreshToken = "RefreshTokenPolicy";

    public const string All = "AllSchemesPolicy";
}
