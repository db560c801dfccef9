/*
 * Takes a snapshot of a TLS certificate check: the certificate, the policy errors, copies of the
 * chain's certificates, the chain's status list, and all status flags merged into one value. A
 * null chain leaves both chain arrays null. Only Construct creates instances and the setters are
 * private, so values stay as Construct set them.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Linq;
using System.Diagnostics.CodeAnalysis;

#nullable enable
namespace CertificateHelper.Models;

public sealed class CertificateValidationInfo
{
	public X509Certificate2? Certificate { get; private set; }
	public SslPolicyErrors SslPolicyErrors { get; private set; }
	public X509ChainStatusFlags ChainStatusFlags { get; private set; }
	public X509Certificate2[]? ChainElements { get; private set; }
	public X509ChainStatus[]? ChainStatus { get; private set; }

	private CertificateValidationInfo()
	{
	}

	public static CertificateValidationInfo Construct(X509Certificate2? certificate, SslPolicyErrors sslPolicyErrors, X509Chain? chain)
	{
		return new CertificateValidationInfo()
		{
			Certificate = certificate,
			ChainStatusFlags = GetIntegratedChainStatusFlags(chain),
			SslPolicyErrors = sslPolicyErrors,
			ChainElements = chain?.ChainElements != null
				? chain.ChainElements.Cast<X509ChainElement>().Select(chainElement => new X509Certificate2(chainElement.Certificate.RawData)).ToArray()
				: null,
			ChainStatus = chain?.ChainStatus
		};
	}

	/// <summary>
	/// ORs all chain statuses together; for example, NotTimeValid plus UntrustedRoot yields both
	/// flags. A null chain or an empty status list yields NoError.
	/// </summary>
	private static X509ChainStatusFlags GetIntegratedChainStatusFlags(X509Chain? chain)
	{
		if (chain == null)
		{
			return X509ChainStatusFlags.NoError;
		}

		X509ChainStatusFlags result = X509ChainStatusFlags.NoError;
		foreach (var chainStatus in chain.ChainStatus)
		{
			result |= chainStatus.Status;
		}

		return result;
	}
}
