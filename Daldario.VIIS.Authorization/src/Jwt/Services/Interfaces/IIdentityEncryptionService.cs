using Microsoft.IdentityModel.Tokens;

namespace Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

/// <summary>
/// Сервис для хранения ключей шифрования JWT
/// </summary>
public interface IIdentityEncryptionService
{
    /// <summary>
    /// Separate from the access key, so a refresh token fails access validation.
    /// </summary>
    SigningCredentials RefreshTokenSigningCredentials { get; }

    SigningCredentials AccessTokenSigningCredentials { get; }

    /// <summary>
    /// Its Key doubles as the decryption key when access tokens are read.
    /// </summary>
    EncryptingCredentials AccessTokenEncryptingCredentials { get; }
}
