using CertificateHelper.Interfaces;
using CertificateHelper.Models;

using Configuration;

using Daldario.VIIS.Logging;

using Renci.SshNet.Common;

using System;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#nullable enable
namespace CertificateHelper;

/// <summary>
/// Makes the HTTP handlers of every outgoing client and holds the callbacks that check a remote
/// TLS certificate or SSH host key through the certificate validator. Until Initialize runs, only
/// certificates without TLS policy errors and no SSH host keys are trusted.
/// </summary>
public static class HttpClientHandlerFactory
{
	private static ICertificateValidator? _certificateValidator;
	private static IConfigDataProvider? _configDataProvider;
	private static IComponentLogger? _logger;

	public static void Initialize(ICertificateValidator certificateValidator, IConfigDataProvider configDataProvider, IComponentLogger logger)
	{
		_certificateValidator = certificateValidator;
		_configDataProvider = configDataProvider;
		_logger = logger.CreateChildLogger(typeof(HttpClientHandlerFactory));
	}

	/// <summary>
	/// A handler that checks server certificates with <see cref="ValidateCallback"/> and offers the
	/// client TLS protocols and cipher suites of the settings.
	/// </summary>
	public static SocketsHttpHandler Create()
	{
		var handler = new SocketsHttpHandler();
		handler.SslOptions.RemoteCertificateValidationCallback = ValidateCallback;
		var serverSettings = _configDataProvider?.Server;
		if (serverSettings != null)
		{
			handler.SslOptions.EnabledSslProtocols = serverSettings.AvailableClientSecurityProtocols;
			if (serverSettings.AvailableClientCipherSuites?.Any() == true)
			{
				handler.SslOptions.CipherSuitesPolicy = new CipherSuitesPolicy(serverSettings.AvailableClientCipherSuites);
			}
		}

		return handler;
	}

	public static bool ValidateCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
	{
		if (sslPolicyErrors == SslPolicyErrors.None)
		{
			return true;
		}

		var hostAddress = sender switch
		{
			HttpRequestMessage request => request.RequestUri,
			SslStream sslStream => new UriBuilder(Uri.UriSchemeHttps, sslStream.TargetHostName).Uri,
			_ => null
		};
		var info = CertificateValidationInfo.Construct(CertificateValidator.ToCertificate2(certificate), sslPolicyErrors, chain);
		return hostAddress != null && _certificateValidator?.ValidateCertificate(hostAddress, info) == true;
	}

	/// <summary>
	/// Trusts the host key when its SHA-256 fingerprint is trusted for the host.
	/// </summary>
	public static void ValidateSshKeyCallback(object sender, HostKeyEventArgs e, string host)
	{
		e.CanTrust = _certificateValidator?.ValidateSshKey(new UriBuilder("ssh", host).Uri, e.FingerPrintSHA256) == true;
		if (!e.CanTrust)
		{
			_logger?.Warn($"Host key {e.FingerPrintSHA256} of {host} is refused");
		}
	}
}
