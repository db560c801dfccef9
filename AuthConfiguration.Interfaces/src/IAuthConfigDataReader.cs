using Common;

namespace AuthConfiguration.Interfaces
{
    /// <summary>
    /// The stored authentication settings and the secret keys of the session tokens.
    /// </summary>
    public interface IAuthConfigDataReader : IInitializableService
    {
        Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration GetAuthConfiguration();

        string GetAccessTokenSigningSecretKey();

        string GetAccessTokenEncryptingSecretKey();

        string GetRefreshTokenSigningSecretKey();
    }
}
