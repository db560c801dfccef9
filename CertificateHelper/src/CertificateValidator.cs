using CertificateHelper.Interfaces;
using CertificateHelper.Models;

using Daldario.VIIS.Logging;

using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

#nullable enable
namespace CertificateHelper;

/// <summary>
/// A certificate is accepted when TLS reports no policy error for it, or when its thumbprint is
/// trusted for the host by a stored rule. An SSH host key is accepted only when trusted by a rule.
/// </summary>
public class CertificateValidator : ICertificateValidator
{
	private readonly ICertificateInfoProvider _certificateInfoProvider;
	private readonly IComponentLogger _logger;

	public CertificateValidator(ICertificateInfoProvider certificateInfoProvider, IComponentLogger logger)
	{
		_certificateInfoProvider = certificateInfoProvider;
		_logger = logger.CreateChildLogger(GetType());
	}

	/// <summary>
	/// Connects to the address (port 443 unless it names one) and reads the certificate the host
	/// presents, whatever its state.
	/// </summary>
	public CertificateValidationInfo GetCertificateValidationInfo(Uri address)
	{
		CertificateValidationInfo? info = null;
		using var tcpClient = new TcpClient(address.Host, address.IsDefaultPort ? 443 : address.Port);
		using var sslStream = new SslStream(tcpClient.GetStream(), false, (_, certificate, chain, errors) =>
		{
			info = CertificateValidationInfo.Construct(ToCertificate2(certificate), errors, chain);
			return true;
		});
		sslStream.AuthenticateAsClient(address.Host);
		return info ?? CertificateValidationInfo.Construct(null, SslPolicyErrors.RemoteCertificateNotAvailable, null);
	}

	public bool ValidateCertificate(Uri hostAddress, CertificateValidationInfo certificateValidationInfo)
	{
		if (certificateValidationInfo.SslPolicyErrors == SslPolicyErrors.None)
		{
			return true;
		}

		var certificate = certificateValidationInfo.Certificate;
		if (certificate != null && _certificateInfoProvider.IsTrustedThumbprint(hostAddress, certificate.Thumbprint))
		{
			return true;
		}

		_logger.Warn($"Certificate of {hostAddress} is not trusted: {certificateValidationInfo.SslPolicyErrors}, " +
			$"{certificateValidationInfo.ChainStatusFlags}, thumbprint {certificate?.Thumbprint}");
		return false;
	}

	/// <summary>
	/// The caller, HttpClientHandlerFactory.ValidateSshKeyCallback, logs a refused key.
	/// </summary>
	public bool ValidateSshKey(Uri hostAddress, string sshKey) => _certificateInfoProvider.IsTrustedThumbprint(hostAddress, sshKey);

	/// <summary>
	/// A copy that outlives the TLS connection which presented the certificate.
	/// </summary>
	internal static X509Certificate2? ToCertificate2(X509Certificate? certificate) =>
		certificate == null ? null : X509CertificateLoader.LoadCertificate(certificate.GetRawCertData());
}
