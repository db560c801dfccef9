/*
 * Reads the three JWT secret keys once, in the constructor, from an auth config reader that must
 * already be initialized. It then returns those cached values, so later config changes are not
 * seen.
 */
using AuthConfiguration.Interfaces;
using Common;
using Common.Exceptions;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

namespace Daldario.VIIS.Authorization.Jwt.Services
{
    public class DatabaseSecretKeysProvider : ISecretKeysProvider
    {
        #region Fields

        private readonly string _accessTokenSigningSecretKey;
        private readonly string _accessTokenEncryptingSecretKey;
        private readonly string _refreshTokenSigningSecretKey;

        #endregion

        #region Constructor

        public DatabaseSecretKeysProvider(IAuthConfigDataReader authConfigDataProvider)
        {
            // The cast requires the reader to also implement IInitializableService; a reader that
            // does not throws InvalidCastException here.
            if (!((IInitializableService)authConfigDataProvider).IsInitialized)
            {
                throw new ServiceNotStartedYetException(nameof(IAuthConfigDataReader));
            }

            _accessTokenSigningSecretKey = authConfigDataProvider.GetAccessTokenSigningSecretKey();
            _accessTokenEncryptingSecretKey = authConfigDataProvider.GetAccessTokenEncryptingSecretKey();
            _refreshTokenSigningSecretKey = authConfigDataProvider.GetRefreshTokenSigningSecretKey();
        }

        #endregion

        #region Methods

        public string GetAccessTokenEncryptingSecretKey()
        {
            return _accessTokenEncryptingSecretKey;
        }

        public string GetAccessTokenSigningSecretKey()
        {
            return _accessTokenSigningSecretKey;
        }

        public string GetRefreshTokenSigningSecretKey()
        {
            return _refreshTokenSigningSecretKey;
        }

        #endregion
    }
}
