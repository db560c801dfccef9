using System.IO;
using System.Security.Cryptography.X509Certificates;
using Common;
using Daldario.VIIS.Logging;

namespace webapi.SettingsConfiguration.ExternalProviders.FileProvider;

/// <summary>
/// Reads the certificates from the certificates folder of the settings, where the certificate generator writes
/// them as &lt;id&gt;.pfx without a password.
/// </summary>
public sealed class FileCertificatesSettingsProvider : ICertificatesExternalSettingsProvider
{
  private readonly IComponentLogger _logger;

  public FileCertificatesSettingsProvider(IComponentLogger parentLogger)
  {
    _logger = parentLogger.CreateChildLogger(typeof(FileCertificatesSettingsProvider));
  }

  public X509Certificate2 GetCertificate(string certificateId)
  {
    var filePath = Path.Combine(CertificateConstants.CertificatesFolderPath, certificateId + ".pfx");
    if (!File.Exists(filePath))
    {
      return null;
    }

    _logger.Info($"Reading certificate {certificateId} from {filePath}");
    return X509CertificateLoader.LoadPkcs12FromFile(filePath, null, X509KeyStorageFlags.Exportable);
  }
}
