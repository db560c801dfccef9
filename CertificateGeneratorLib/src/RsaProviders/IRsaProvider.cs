/*
 * Abstraction for obtaining an RSA instance of a given key size.
 */
using System.Security.Cryptography;

namespace CertificateGeneratorLib.RsaProviders;

public interface IRsaProvider
{
    RSA GetInstance(int keySize);
}
