/*
 * Turns a persisted user into a ClaimsPrincipal with one name claim, one role claim for each
 * comma-separated part of the user's Roles string, and an anonymous claim for anonymous users. It
 * also wraps that principal in an AuthenticationTicket.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Persistence.NHibernateDatabase.Scheme.Models.Users;

namespace Daldario.VIIS.Authorization
{
    public static class ClaimsExtensions
    {
        #region Methods

        public static ClaimsPrincipal CreateUserIdentity(this User user, string authenticationType)
        {
            Claim userNameClaim = new Claim(ClaimTypes.Name, user.Name);
            // For example, "Admin,Guest" gives two role claims. The parts are not trimmed, and a
            // null Roles gives no role claims.
            Claim[] rolesClaims = user.Roles?.Split(',')?.Select(x => new Claim(ClaimTypes.Role, x))?.ToArray();

            List<Claim> userClaims = new List<Claim>(capacity: 1 + (rolesClaims?.Length ?? 0));
            userClaims.Add(userNameClaim);
            if (rolesClaims != null)
            {
                userClaims.AddRange(rolesClaims);
            }

            if (user.IsAnonymous)
            {
                userClaims.Add(InternalAnonymousUserUtils.CreateAnonymousInternalUserClaim(user.Name));
            }

            // BootstrapContext keeps the source user object with the identity.
            return new ClaimsPrincipal(new ClaimsIdentity(userClaims, authenticationType) { BootstrapContext = user });
        }

        public static AuthenticationTicket CreateAuthenticationTicket(this User user, string authenticationType)
        {
            ClaimsPrincipal claimsPrincipal = CreateUserIdentity(user, authenticationType);
            return new AuthenticationTicket(claimsPrincipal, authenticationType);
        }

        #endregion
    }
}
