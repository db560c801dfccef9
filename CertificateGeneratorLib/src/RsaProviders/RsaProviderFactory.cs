/*
 * Static shortcut that creates an RSA key through a new DefaultRsaProvider on each call.
 */
using System.Security.Cryptography;

namespace CertificateGeneratorLib.RsaProviders;

public static class RsaProviderFactory
{
    public static RSA Create(int keySize)
    {
        return new DefaultRsaProvider().GetInstance(keySize);
    }
}
