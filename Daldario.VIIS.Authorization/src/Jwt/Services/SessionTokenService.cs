/*
 * Issues access and refresh tokens tied to a session and stores the session in the session
 * service. The session holds SHA-256 hashes of both tokens, which the session filters compare
 * against. A refresh creates new tokens for an existing session and overwrites its lifetimes and
 * hashes. Invalidation removes sessions chosen by a filter.
 */
using Daldario.VIIS.Authorization.Exceptions;
using Daldario.VIIS.Authorization.Jwt.Models;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Daldario.VIIS.Authorization.Models;
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Sessions.Filters;
using Common;

namespace Daldario.VIIS.Authorization.Jwt.Services
{
    public class SessionTokenService : ISessionTokenService
    {
        #region Fields

        private readonly ISessionService _sessionService;
        private readonly ITokenService _tokenService;

        private readonly object _lock = new object();

        #endregion

        #region Constructor

        public SessionTokenService(ISessionService sessionService, ITokenService tokenService)
        {
            _sessionService = sessionService;
            _tokenService = tokenService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The session is saved only after both tokens exist, because its lifetime and stored
        /// hashes come from the tokens.
        /// </summary>
        public SessionTokens CreateSessionTokens(User user)
        {
            Session session = Session.Create(user);

            RefreshToken refreshToken = _tokenService.CreateRefreshToken(new CreateRefreshTokenParameters()
            {
                SessionId = session.Id,
            });

            AccessToken accessToken = _tokenService.CreateAccessToken(new CreateAccessTokenParameters
            {
                Username = user.Name,
                SessionId = session.Id,
            });

            // ActiveTo takes the access token expiry and ValidTo takes the refresh token expiry.
            // The cache entry expires at ValidTo.
            session.UpdateLifeTime(accessToken.ValidTo, refreshToken.ValidTo);
            // Only hashes are kept, not raw tokens. Filters match the caller's access token hash
            // against this value.
            session.AddOrUpdateParameter(SessionConstants.AccessTokenHashKey, accessToken.Value.GetSha256Hash());
            session.AddOrUpdateParameter(SessionConstants.RefreshTokenHashKey, refreshToken.Value.GetSha256Hash());

            // SaveSession throws AddingExpiredSessionException if the refresh token's ValidTo is
            // already past.
            _sessionService.SaveSession(session);

            return new SessionTokens
            {
                AccessToken = accessToken,
                RefreshToken = refreshToken,
                Session = session
            };
        }

        /// <summary>
        /// Only user.Name is used here, for the access token; the session's stored SessionInfo
        /// keeps its original user data.
        /// </summary>
        public SessionTokens RefreshSessionTokens(string sessionId, User user)
        {
            // The lock serializes refreshes through this instance, so two concurrent refreshes
            // cannot interleave their hash updates on one session.
            lock (_lock)
            {
                Session session = _sessionService.GetSession(sessionId);

                if (session == null)
                {
                    throw new SessionNotFoundException(sessionId);
                }

                var refreshToken = _tokenService
                    .CreateRefreshToken(new CreateRefreshTokenParameters()
                    {
                        SessionId = session.Id,
                    });

                AccessToken accessToken = _tokenService.CreateAccessToken(new CreateAccessTokenParameters
                {
                    Username = user.Name,
                    SessionId = session.Id,
                });

                session.UpdateLifeTime(accessToken.ValidTo, refreshToken.ValidTo);
                // Overwriting the hashes means the previous access and refresh tokens no longer
                // match this session.
                session.AddOrUpdateParameter(SessionConstants.AccessTokenHashKey, accessToken.Value.GetSha256Hash());
                session.AddOrUpdateParameter(SessionConstants.RefreshTokenHashKey, refreshToken.Value.GetSha256Hash());

                _sessionService.SaveSession(session);

                return new SessionTokens
                {
                    AccessToken = accessToken,
                    RefreshToken = refreshToken,
                    Session = session
                };
            }
        }

        /// <summary>
        /// The filter used here only ever matches when hasAccessToAllSessions is true, so a false
        /// value removes nothing.
        /// </summary>
        public void InvalidateUsersSessions(string currentUserTokenHash, string username, bool hasAccessToAllSessions)
        {
            var isUserSessionFilter = new IsUserSessionOwnedExceptCurrentFilter(currentUserTokenHash, username, hasAccessToAllSessions);
            _sessionService.RemoveSessions(isUserSessionFilter);
        }

        #endregion
    }
}
