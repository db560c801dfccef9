/*
 * Selects a named user's sessions: all of them when hasAccessToAllSessions is true, otherwise only
 * the one whose access-token hash equals the caller's.
 */
using Daldario.VIIS.Authorization.Models;
using System;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters
{
    public class IsUserSessionOwnedFilter : ISessionFilter
    {
        #region Fields

        private readonly string _currentUserAccessTokenHash;
        private readonly string _username;
        private readonly bool _hasAccessToAllSessions;

        #endregion

        #region Constructor

        public IsUserSessionOwnedFilter(string currentUserAccessTokenHash, string username, bool hasAccessToAllSessions)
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

            // The username must match in both cases. The flag only drops the hash-equality
            // requirement, so even full access never selects another user's sessions.
            return session.GetInfo().Username == _username &&
                (_hasAccessToAllSessions || accessTokenHash == _currentUserAccessTokenHash);
        }

        #endregion
    }
}
