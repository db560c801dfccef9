/*
 * Generates a CA and a leaf signed by it, then builds the leaf's chain trusting only that CA and
 * skipping revocation; the chain must end at the CA, and the leaf must carry its private key.
 */
using System.Security.Cryptography.X509Certificates;
using CertificateGeneratorLib;
using Xunit;

namespace IntegrationServer.Tests.Foundation;

public class CertificateGeneratorTests
{
    [Fact]
    public void LeafCertificateChainsToTheGeneratedAuthority()
    {
        using var ca = CertificateGenerator.GenerateCaCertificate(2048);
        using var leaf = CertificateGenerator.GenerateSvmCertificate(ca, 2048);

        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

        Assert.True(chain.Build(leaf), string.Join("; ", chain.ChainStatus.Select(s => s.StatusInformation)));
        Assert.Equal(ca.Thumbprint, chain.ChainElements[^1].Certificate.Thumbprint);
        Assert.True(leaf.HasPrivateKey);
    }
}
