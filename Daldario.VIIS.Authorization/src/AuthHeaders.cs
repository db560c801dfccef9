namespace Daldario.VIIS.Authorization;

/// <summary>
/// Заголовки запроса для аутентификации
/// </summary>
public static class AuthHeaders
{
    /// <summary>
    /// Заголовок запроса, используемый для аутентификации 
    /// клиента с помощью сессионного токена в v1 HTTP-коннекторе.
    /// </summary>
    public const string SessionTokenAuthenticationKey = "SESSION_ID";

    /// <summary>
    /// Описывает refresh-token, используемом для обновления пары токенов
    /// </summary>
    public const string RefreshToken = "RefreshToken";
}
