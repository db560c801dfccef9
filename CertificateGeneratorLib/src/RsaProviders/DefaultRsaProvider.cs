/*
 * Supplies RSA keys of a requested size from the platform's default RSA implementation.
 */
using System.Security.Cryptography;

namespace CertificateGeneratorLib.RsaProviders;

public class DefaultRsaProvider : IRsaProvider
{
    public RSA GetInstance(int keySize)
    {
        return RSA.Create(keySize);
    }
}
