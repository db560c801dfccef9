/*
 * Groups three secret-key strings, whose names mark them as encrypted, for access-token signing,
 * access-token encryption and refresh-token signing.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Authentication
{
    public class JwtConfiguration
    {
        public virtual string AccessTokenSigningSecretKeyEncrypted { get; set; }

        public virtual string AccessTokenEncryptingSecretKeyEncrypted { get; set; }

        public virtual string RefreshTokenSigningSecretKeyEncrypted { get; set; }
    }
}
