/*
 * Selects sessions the caller may see: every session that has an access-token hash when
 * hasAccessToAllSessions is true, otherwise only the session whose hash equals the caller's.
 */
using Daldario.VIIS.Authorization.Models;
using System;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters
{
    public class HasAccessToSessionFilter : ISessionFilter
    {
        #region Fields

        private readonly string _currentUserAccessTokenHash;
        private readonly bool _hasAccessToAllSessions;

        #endregion

        #region Constructor

        public HasAccessToSessionFilter(string currentUserAccessTokenHash, bool hasAccessToAllSessions)
        {
            _currentUserAccessTokenHash = currentUserAccessTokenHash;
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

            // Sessions without a stored access-token hash never match, whatever the access flag.
            if (String.IsNullOrEmpty(accessTokenHash))
            {
                return false;
            }

            return _hasAccessToAllSessions || accessTokenHash == _currentUserAccessTokenHash;
        }

        #endregion
    }
}
