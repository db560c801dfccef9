using System.Collections.Generic;
using System.IO;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;

namespace webapi.SettingsConfiguration.ExternalProviders.FileProvider;

/// <summary>
/// Reads the accounts from the file accounts.json in the settings folder: an object of passwords by account
/// name, e.g. <c>{ "admin": "password" }</c>.
/// </summary>
public sealed class FileAccountsSettingsProvider : IAccountsExternalSettingsProvider
{
  private const string AccountsFileName = "accounts.json";

  private readonly IComponentLogger _logger;
  private readonly ISerializer _serializer;
  private readonly string _filePath;

  public FileAccountsSettingsProvider(IComponentLogger parentLogger, ISerializer serializer, string path)
  {
    _logger = parentLogger.CreateChildLogger(typeof(FileAccountsSettingsProvider));
    _serializer = serializer;
    _filePath = Path.Combine(path, AccountsFileName);
  }

  public IReadOnlyDictionary<string, string> GetAccounts()
  {
    if (!File.Exists(_filePath))
    {
      return new Dictionary<string, string>();
    }

    _logger.Info($"Reading accounts from {_filePath}");
    return _serializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_filePath));
  }

  public void RemoveAccounts()
  {
    File.Delete(_filePath);
  }
}
