using System.Security.Cryptography.X509Certificates;

namespace webapi.SettingsConfiguration.ExternalProviders;

/// <summary>
/// Certificates (with their private keys) left outside the service, by id (Common.CertificateConstants).
/// </summary>
public interface ICertificatesExternalSettingsProvider
{
  /// <summary>
  /// The certificate left under <paramref name="certificateId"/>, or <c>null</c>.
  /// </summary>
  X509Certificate2 GetCertificate(string certificateId);
}
