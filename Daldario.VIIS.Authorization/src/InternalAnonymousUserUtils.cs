using System.Security.Claims;
using System.Linq;
using System;

namespace Daldario.VIIS.Authorization
{
    /// <summary>
    /// Этот класс содержит вспомогательные методы для работы с анонимными пользователями, которые создаются внутри системы.
    /// </summary>
    public static class InternalAnonymousUserUtils
    {
        #region Methods

        #region Methods for working with users

        /// <summary>
        /// The claim value is the user name. Only the presence of the claim type matters to
        /// IsInternalAnonymousUser.
        /// </summary>
        public static Claim CreateAnonymousInternalUserClaim(string userName)
        {
            return new Claim(ClaimTypes.Anonymous, userName);
        }

        public static bool IsInternalAnonymousUser(ClaimsPrincipal claimsPrincipal)
        {
            // The type match ignores case, and any claim value counts.
            return claimsPrincipal.Claims.Any(x => string.Equals(x.Type, ClaimTypes.Anonymous, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #endregion
    }
}
