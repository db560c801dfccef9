using System.Collections.Generic;

namespace webapi.SettingsConfiguration.ExternalProviders;

/// <summary>
/// Passwords of accounts left outside the service to be set at its start.
/// </summary>
public interface IAccountsExternalSettingsProvider
{
  /// <summary>
  /// The passwords by account name; empty when none were left.
  /// </summary>
  IReadOnlyDictionary<string, string> GetAccounts();

  /// <summary>
  /// Removes the imported accounts, so that their passwords do not stay behind.
  /// </summary>
  void RemoveAccounts();
}
