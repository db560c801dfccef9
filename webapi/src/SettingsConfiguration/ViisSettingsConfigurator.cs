using System;
using System.Security.Cryptography.X509Certificates;
using Common;
using Common.ErrorHandling;
using Microsoft.Extensions.DependencyInjection;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using TreeStorage.Interfaces;
using Users.Interfaces;
using webapi.SettingsConfiguration.ExternalProviders;

namespace webapi.SettingsConfiguration;

/// <summary>
/// Sets the passwords of existing accounts as the accounts provider gives them (then removes them there), and
/// keeps the service's own certificate in the tree storage: sub-storage "DerCertificates", node "viis", values
/// "Body" (base64 DER) and "PrivateKey" (base64 PKCS#8, encrypted by <see cref="IEncryptionService"/>). The users,
/// the encryption service and the storage are resolved only when there is something to import, so a start without
/// anything to import does not open the main database here.
/// </summary>
public sealed class ViisSettingsConfigurator : IViisSettingsConfigurator
{
  private readonly IAccountsExternalSettingsProvider _accountsProvider;
  private readonly ICertificatesExternalSettingsProvider _certificatesProvider;
  private readonly Lazy<IUsersDataProvider> _usersProvider;
  private readonly Lazy<IEncryptionService> _encryptionService;
  private readonly Lazy<ITreeStorage> _storage;
  private readonly IComponentLogger _logger;

  public ViisSettingsConfigurator(
    IAccountsExternalSettingsProvider accountsProvider,
    ICertificatesExternalSettingsProvider certificatesProvider,
    IServiceProvider serviceProvider,
    IComponentLogger parentLogger)
  {
    Invariant.IsNotNull(accountsProvider);
    Invariant.IsNotNull(certificatesProvider);
    _accountsProvider = accountsProvider;
    _certificatesProvider = certificatesProvider;
    _usersProvider = new(serviceProvider.GetRequiredService<IUsersDataProvider>);
    _encryptionService = new(serviceProvider.GetRequiredService<IEncryptionService>);
    _storage = new(serviceProvider.GetRequiredService<ITreeStorage>);
    _logger = parentLogger.CreateChildLogger(typeof(ViisSettingsConfigurator));
  }

  public void ImportStartSettings()
  {
    ImportAccounts();
    ImportCertificate(CertificateConstants.ViisCertificateId);
  }

  private void ImportAccounts()
  {
    var accounts = _accountsProvider.GetAccounts();
    if (accounts.Count == 0)
    {
      return;
    }

    foreach (var (name, password) in accounts)
    {
      var user = _usersProvider.Value.GetUser(name);
      if (user == null)
      {
        _logger.Warn($"Account {name} does not exist, its password is not imported");
        continue;
      }

      var salt = Utils.MakeCryptoGuid().ToString();
      _usersProvider.Value.UpdateUser(name, new User
      {
        Roles = user.Roles,
        Salt = salt,
        SaltedPasswordHash = Utils.GetSha256Hash(password + salt),
        EncryptedPassword = _encryptionService.Value.Encrypt(password),
      });
      _logger.Info($"Password of account {name} is imported");
    }

    _accountsProvider.RemoveAccounts();
  }

  private void ImportCertificate(string certificateId)
  {
    using var certificate = _certificatesProvider.GetCertificate(certificateId);
    if (certificate == null)
    {
      return;
    }

    using var privateKey = certificate.GetRSAPrivateKey();
    Invariant.IsNotNull(privateKey, $"Certificate {certificateId} has no private key");
    using (var transaction = _storage.Value.GetOrCreateSubStorage("DerCertificates").BeginUpdate())
    {
      var values = transaction.Root.GetOrCreateSubnode(certificateId).Values;
      values["Body"] = Convert.ToBase64String(certificate.RawData);
      values["PrivateKey"] = _encryptionService.Value.Encrypt(Convert.ToBase64String(privateKey.ExportPkcs8PrivateKey()));
      transaction.Commit();
    }

    _logger.Info($"Certificate {certificateId} ({certificate.Thumbprint}) is imported");
  }
}
