/*
 * Builds a fixed set of named certificate rules once, in the constructor, each a predicate over
 * the CertificateValidationInfo of a presented certificate. Most of them test chain status flags
 * through HasChainStatus; the availability and name-mismatch rules read the TLS policy errors
 * instead. ErrorRules gathers six of them and leaves out expiry and name mismatch.
 */
using CertificateHelper.Interfaces;
using CertificateHelper.Models;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#nullable enable
namespace CertificateHelper;

/// <summary>
/// The conditions read from the TLS policy errors and the chain status of a presented
/// certificate.
/// </summary>
public class CertificateValidationRulesProvider : ICertificateValidationRulesProvider
{
	/// <summary>
	/// CertificateIsInvalid holds when the chain reports any one of these flags, because
	/// HasChainStatus matches on a shared bit; a chain with only Cyclic set already counts.
	/// </summary>
	private const X509ChainStatusFlags InvalidCertificateFlags =
		X509ChainStatusFlags.NotSignatureValid | X509ChainStatusFlags.NotValidForUsage | X509ChainStatusFlags.InvalidExtension |
		X509ChainStatusFlags.InvalidBasicConstraints | X509ChainStatusFlags.InvalidPolicyConstraints |
		X509ChainStatusFlags.InvalidNameConstraints | X509ChainStatusFlags.HasNotSupportedCriticalExtension |
		X509ChainStatusFlags.Cyclic;

	public CertificateValidationRulesProvider()
	{
		// Also holds when the certificate is null, even if the policy errors lack
		// RemoteCertificateNotAvailable.
		RemoteCertificateIsNotAvailable = new CertificateValidationRule(info =>
			info.Certificate == null || info.SslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNotAvailable));
		CertificateIsInvalid = HasChainStatus(InvalidCertificateFlags);
		CertificateHasUntrustedRootCertificate = HasChainStatus(X509ChainStatusFlags.UntrustedRoot);
		CertificateIsRevoked = HasChainStatus(X509ChainStatusFlags.Revoked);
		CertificateIsExplicitelyUntrusted = HasChainStatus(X509ChainStatusFlags.ExplicitDistrust);
		CertificateHasPartialChain = HasChainStatus(X509ChainStatusFlags.PartialChain);
		CertificateHasExpired = HasChainStatus(X509ChainStatusFlags.NotTimeValid);
		CertificateNameIsMismatched = new CertificateValidationRule(info =>
			info.SslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch));
		ErrorRules = new[]
		{
			RemoteCertificateIsNotAvailable, CertificateIsInvalid, CertificateHasUntrustedRootCertificate,
			CertificateIsRevoked, CertificateIsExplicitelyUntrusted, CertificateHasPartialChain
		};
	}

	public CertificateValidationRule[] ErrorRules { get; }
	public CertificateValidationRule RemoteCertificateIsNotAvailable { get; }
	public CertificateValidationRule CertificateIsInvalid { get; }
	public CertificateValidationRule CertificateHasUntrustedRootCertificate { get; }
	public CertificateValidationRule CertificateIsRevoked { get; }
	public CertificateValidationRule CertificateIsExplicitelyUntrusted { get; }
	public CertificateValidationRule CertificateHasPartialChain { get; }
	public CertificateValidationRule CertificateHasExpired { get; }
	public CertificateValidationRule CertificateNameIsMismatched { get; }

	/// <summary>
	/// True when the chain status shares at least one bit with the mask: NotTimeValid|Revoked
	/// tested against Revoked leaves Revoked, which is nonzero, so the rule holds.
	/// </summary>
	private static CertificateValidationRule HasChainStatus(X509ChainStatusFlags flags) =>
		new(info => (info.ChainStatusFlags & flags) != 0);
}
