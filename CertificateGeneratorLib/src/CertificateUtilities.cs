using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateGeneratorLib;

public static class CertificateUtilities
{
    /// <summary>
    /// Returns the key as unencrypted PKCS#8 bytes; a certificate without an RSA private key, or
    /// whose key cannot be exported, cannot be handled here.
    /// </summary>
    public static byte[] GetPrivateKeyBytes(X509Certificate2 certificate)
    {
        using var existingRsa = certificate.GetRSAPrivateKey();
        using var tempPrivateKey = RSA.Create();
        // SecureString is no longer supported, export it as byte and override with the password.
        var pkcs = existingRsa.ExportEncryptedPkcs8PrivateKey(string.Empty,
            new PbeParameters(
                PbeEncryptionAlgorithm.Aes256Cbc,  // Encryption: AES-256-CBC
                HashAlgorithmName.SHA256,          // Hmac: SHA256
                1));

        // The round trip through encrypted PKCS#8 into a new RSA object yields a key whose
        // plaintext export is allowed.
        tempPrivateKey.ImportEncryptedPkcs8PrivateKey(string.Empty, pkcs, out _); // Import with pswd
        return tempPrivateKey.ExportPkcs8PrivateKey();
    }

    public static void WriteCertificateInfoToFile(string outputFolder, string id, X509Certificate2 certificate)
    {
        // The file is named "<id>.pfx" in outputFolder, overwriting any existing file, and is
        // written without a password.
        File.WriteAllBytes(Path.Combine(outputFolder, id + ".pfx"), certificate.Export(X509ContentType.Pfx));
    }
}
