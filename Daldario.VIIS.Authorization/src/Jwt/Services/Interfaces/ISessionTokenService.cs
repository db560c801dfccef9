/*
 * Contract for issuing a token pair for a user, reissuing a pair for an existing session id, and
 * invalidating a user's sessions.
 */
using Daldario.VIIS.Authorization.Jwt.Models;
using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

/// <summary>
/// Сервис, создающий пары токенов сессии
/// </summary>
public interface ISessionTokenService
{
    SessionTokens CreateSessionTokens(User user);

    SessionTokens RefreshSessionTokens(string sessionId, User user);

    void InvalidateUsersSessions(string currentUserTokenHash, string username, bool hasAccessToAllSessions);
}
