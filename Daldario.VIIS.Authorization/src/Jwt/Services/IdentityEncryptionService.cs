/*
 * Builds the JWT credentials once, in the constructor, from the keys of an ISecretKeysProvider:
 * encrypting credentials for access tokens, and separate signing credentials for access and
 * refresh tokens. Each key string is UTF-8 encoded into a symmetric key. A null, empty or
 * whitespace key makes construction throw ArgumentNullException.
 */
using System;
using System.Text;

using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

using Microsoft.IdentityModel.Tokens;

namespace Daldario.VIIS.Authorization.Jwt.Services
{
    public class IdentityEncryptionService : IIdentityEncryptionService
    {
        #region Fields

        private readonly ISecretKeysProvider _secretKeysProvider;

        private readonly EncryptingCredentials _accessTokenEncryptingCredentials;
        private readonly SigningCredentials _accessTokenSigningCredentials;
        private readonly SigningCredentials _refreshTokenSigningCredentials;

        #endregion

        #region Properties

        public EncryptingCredentials AccessTokenEncryptingCredentials => _accessTokenEncryptingCredentials;
        public SigningCredentials AccessTokenSigningCredentials => _accessTokenSigningCredentials;

        public SigningCredentials RefreshTokenSigningCredentials => _refreshTokenSigningCredentials;

        #endregion

        #region Constructor

        public IdentityEncryptionService(ISecretKeysProvider secretKeysProvider)
        {
            _secretKeysProvider = secretKeysProvider;
            // _secretKeysProvider must be assigned before these calls, because each Create method
            // reads its key from it.
            _accessTokenEncryptingCredentials = CreateAccessTokenEncryptingCredentials();
            _accessTokenSigningCredentials = CreateAccessTokenSigningCredentials();
            _refreshTokenSigningCredentials = CreateRefreshTokenSigningCredentials();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses direct key use ("dir") with A256CBC-HS512, so the secret itself is the content key.
        /// That algorithm needs a 512-bit key, for example 64 ASCII characters giving 64 bytes.
        /// Non-ASCII characters take more than one UTF-8 byte each, so the byte count can be larger
        /// than the character count.
        /// </summary>
        private EncryptingCredentials CreateAccessTokenEncryptingCredentials()
        {
            var accessTokenEncryptingSecretKey = _secretKeysProvider.GetAccessTokenEncryptingSecretKey();
            // Whitespace-only keys are rejected too, even though the exception type says null.
            if (String.IsNullOrWhiteSpace(accessTokenEncryptingSecretKey))
            {
                throw new ArgumentNullException(nameof(accessTokenEncryptingSecretKey));
            }

            byte[] secretKeyBytes = Encoding.UTF8.GetBytes(accessTokenEncryptingSecretKey);
            SymmetricSecurityKey accessTokenSymmetricSecurityKey = new SymmetricSecurityKey(secretKeyBytes);

            return new EncryptingCredentials(
                accessTokenSymmetricSecurityKey,
                System.IdentityModel.Tokens.Jwt.JwtConstants.DirectKeyUseAlg,
                SecurityAlgorithms.Aes256CbcHmacSha512);
        }

        /// <summary>
        /// Signs access tokens with HMAC-SHA256 under a key that is separate from the encrypting
        /// key.
        /// </summary>
        private SigningCredentials CreateAccessTokenSigningCredentials()
        {
            var accessTokenSigningSecretKey = _secretKeysProvider.GetAccessTokenSigningSecretKey();
            if (String.IsNullOrWhiteSpace(accessTokenSigningSecretKey))
            {
                throw new ArgumentNullException(nameof(accessTokenSigningSecretKey));
            }

            byte[] secretKeyBytes = Encoding.UTF8.GetBytes(accessTokenSigningSecretKey);
            SymmetricSecurityKey accessTokenSymmetricSecurityKey = new SymmetricSecurityKey(secretKeyBytes);

            return new SigningCredentials(
                accessTokenSymmetricSecurityKey,
                SecurityAlgorithms.HmacSha256);
        }

        /// <summary>
        /// Refresh tokens use their own HMAC-SHA256 key, so a signature made with the access
        /// signing key does not verify as a refresh token signature.
        /// </summary>
        private SigningCredentials CreateRefreshTokenSigningCredentials()
        {
            var refreshTokenSigningSecretKey = _secretKeysProvider.GetRefreshTokenSigningSecretKey();
            if (String.IsNullOrWhiteSpace(refreshTokenSigningSecretKey))
            {
                throw new ArgumentNullException(nameof(refreshTokenSigningSecretKey));
            }

            byte[] secretKeyBytes = Encoding.UTF8.GetBytes(refreshTokenSigningSecretKey);
            SymmetricSecurityKey accessTokenSymmetricSecurityKey = new SymmetricSecurityKey(secretKeyBytes);

            return new SigningCredentials(
                accessTokenSymmetricSecurityKey,
                SecurityAlgorithms.HmacSha256);
        }

        #endregion
    }
}
