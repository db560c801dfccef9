/*
 * Builds RSA certificates signed with SHA-256 and PKCS#1 padding: a self-signed CA certificate
 * valid for ten years, and an endpoint certificate signed by a given issuer over the issuer's own
 * validity window. Both get the same subject fields except the common name, an 8-byte random
 * serial, and the same kind of Subject Alternative Name extension built from the machine's IPv4
 * addresses and host name. A certificate returned by GenerateCaCertificate carries its private key
 * and can serve as that issuer.
 */
using CertificateGeneratorLib.Extensions;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertificateGeneratorLib;

public static class CertificateGenerator
{

    public static X509Certificate2 GenerateCaCertificate(int keySize)
    {
        // Eight random bytes serve both as the certificate serial number and as the serial inside
        // the authority key identifier, so the two agree.
        var rnd = new byte[8];
        RandomNumberGenerator.Fill(rnd); 

        // Each pair becomes Key=Value, and the pairs are joined with commas into the subject name;
        // the common name is the local host name followed by " CA".
        var distinguishedNameDict = new Dictionary<string, string>
        {
            {"C", "RU"},
            {"ST", "Moscow"},
            {"L", "Moscow"},
            {"O", "Daldario"},
            {"OU", "RND"},
            {"CN", Dns.GetHostEntry("localhost").HostName + " CA"},
            {"E", "info@daldario.com"}
        };

        var distinguishedName =
            new X500DistinguishedName(string.Join(",",
                distinguishedNameDict.Select(x => x.Key + "=" + x.Value)));

        using (var rsa = RSA.Create(keySize))
        {
            var request = new CertificateRequest(distinguishedName, rsa, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);

            //extensions
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign |
                                                                        X509KeyUsageFlags.DataEncipherment |
                                                                        X509KeyUsageFlags.KeyEncipherment |
                                                                        X509KeyUsageFlags.DigitalSignature, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection
            { new("1.3.6.1.5.5.7.3.1"), new("1.3.6.1.5.5.7.3.2") }, false));
            request.CertificateExtensions.Add(BuildSubjectAlternativeNameExtension());
            // The subject key identifier is derived from the request's public key, and its hex
            // string is fed to the authority key identifier, so the CA names its own key as the
            // issuing key.
            var ski = new X509SubjectKeyIdentifierExtension(request.PublicKey, false);
            request.CertificateExtensions.Add(ski);
            request.CertificateExtensions.Add(Extensions.X509AuthorityKeyIdentifierExtension.Create(ski.SubjectKeyIdentifier,
                distinguishedName, new ReadOnlySpan<byte>(rnd)));

            // Validity starts at midnight UTC of the previous day and ends ten years after today's
            // midnight UTC, whatever time of day the method runs.
            var notbefore = DateTime.UtcNow.Date.Subtract(TimeSpan.FromDays(1));
            var notafter = DateTime.UtcNow.Date.AddYears(10);
            // Signing with the same key and passing the subject name as issuer makes the
            // certificate self-signed; the private key is then attached to the returned copy.
            var generator = X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1);
            return request.Create(distinguishedName, generator, notbefore, notafter, rnd)
                .CopyWithPrivateKey(rsa);
        }
    }

    // Issue a standard endpoint auth certificate chaining up to the root CA and respecting cert lifetime.
    public static X509Certificate2 GenerateSvmCertificate(X509Certificate2 issuerCertificate, int keySize)
    {
        var rnd = new byte[8];
        RandomNumberGenerator.Fill(rnd);

        var distinguishedNameDict = new Dictionary<string, string>
        {
            {"C", "RU"},
            {"ST", "Moscow"},
            {"L", "Moscow"},
            {"O", "Daldario"},
            {"OU", "RND"},
            {"CN", Dns.GetHostEntry("localhost").HostName},
            {"E", "info@daldario.com"}
        };

        var distinguishedName =
            new X500DistinguishedName(string.Join(",",
                distinguishedNameDict.Select(x => x.Key + "=" + x.Value)));

        using var rsa = RSA.Create(keySize);

        var request = new CertificateRequest(distinguishedName, rsa, HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1)
        {
            CertificateExtensions =
            {
                new X509BasicConstraintsExtension(false, false, 0, false),
                new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment |
                                          X509KeyUsageFlags.DigitalSignature, false),
                new X509EnhancedKeyUsageExtension(new OidCollection
                { new("1.3.6.1.5.5.7.3.1"), new("1.3.6.1.5.5.7.3.2") }, false)
            }
        };

        // The same Subject Alternative Name entries as the authority
        request.CertificateExtensions.Add(BuildSubjectAlternativeNameExtension());

        // The issuer must carry a private key to sign, and copying its NotBefore and NotAfter
        // keeps the endpoint certificate from outliving it; the new key is attached afterwards.
        return request.Create(issuerCertificate, issuerCertificate.NotBefore, issuerCertificate.NotAfter, rnd)
            .CopyWithPrivateKey(rsa);
    }

    // Build the Subject Alternative Name extension
    private static X509Extension BuildSubjectAlternativeNameExtension()
    {
        var addresses = NetworkInterfaces.GetAdapterAddresses(AddressSelectionType.IpV4)
            .Select(x => x.IpAddress).ToList();
        var sanBuilder = new SubjectAlternativeNameBuilder();
        foreach (var address in addresses) sanBuilder.AddIpAddress(address);
        var dnsNames = addresses.Select(x => x.ToString()).ToList();
        dnsNames.Add(Dns.GetHostEntry("localhost").HostName);
        foreach (var dnsName in dnsNames) sanBuilder.AddDnsName(dnsName);
        return sanBuilder.Build(false);
    }
}
