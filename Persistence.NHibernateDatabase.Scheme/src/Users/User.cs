/*
 * A user account with a name, a salted password hash and its salt, roles in one string, an
 * encrypted password and an anonymous flag.
 */
using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;

namespace Persistence.NHibernateDatabase.Scheme.Models.Users
{
    public class User
    {
        public virtual ulong Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string SaltedPasswordHash { get; set; }
        public virtual string Salt { get; set; }
        public virtual string Roles { get; set; }
        public virtual string EncryptedPassword { get; set; }
        public virtual bool IsAnonymous { get; set; }
    }
}
