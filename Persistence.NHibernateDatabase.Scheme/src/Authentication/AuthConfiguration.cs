/*
 * Holds an id and a JWT settings object; the Jwt getter creates an empty JwtConfiguration when
 * none is set, so it never returns null.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Authentication
{
    public class AuthConfiguration
    {
        private JwtConfiguration _jwt;

        public virtual ulong Id { get; set; }

        public virtual JwtConfiguration Jwt
        {
            get => _jwt ??= new JwtConfiguration();
            set => _jwt = value;
        }
    }
}
