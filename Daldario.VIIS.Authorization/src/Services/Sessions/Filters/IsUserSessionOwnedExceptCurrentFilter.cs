/*
 * Selects the named user's other sessions, every session except the one holding the caller's
 * current access token, for removal by SessionTokenService.
 */
using Daldario.VIIS.Authorization.Models;
using System;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters
{
    public class IsUserSessionOwnedExceptCurrentFilter : ISessionFilter
    {
        #region Fields

        private readonly string _currentUserAccessTokenHash;
        private readonly string _username;
        private readonly bool _hasAccessToAllSessions;

        #endregion

        #region Constructor

        public IsUserSessionOwnedExceptCurrentFilter(string currentUserAccessTokenHash, string username, bool hasAccessToAllSessions)
        {
            _currentUserAccessTokenHash = currentUserAccessTokenHash;
            _username = username;
            _hasAccessToAllSessions = hasAccessToAllSessions;
        }

        #endregion

        #region Methods

        public bool CheckCondition(Session session)
        {
            if (session == null)
            {
                return false;
            }

            string accessTokenHash = session.GetParameter<string>(SessionConstants.AccessTokenHashKey);

            if (String.IsNullOrEmpty(accessTokenHash))
            {
                return false;
            }

            SessionInfo sessionInfo = session.GetInfo();

            // All three conditions must hold. For example, with the flag true, username "bob" and
            // current hash H, it matches bob's sessions with hash K and not bob's session with
            // hash H. With the flag false, nothing matches.
            return _hasAccessToAllSessions && sessionInfo.Username == _username && accessTokenHash != _currentUserAccessTokenHash;
        }

        #endregion
    }
}
