/*
 * Supplies three secret key strings: access signing, refresh signing and access encryption.
 */
namespace Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

public interface ISecretKeysProvider
{
    string GetAccessTokenSigningSecretKey();

    string GetRefreshTokenSigningSecretKey();

    string GetAccessTokenEncryptingSecretKey();
}
