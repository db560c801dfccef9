namespace webapi.SettingsConfiguration;

/// <summary>
/// Takes in, at the service's start, the settings that an installer left in the settings folder.
/// </summary>
public interface IViisSettingsConfigurator
{
  /// <summary>
  /// Imports the accounts' passwords and the service's certificate, where they were left.
  /// </summary>
  void ImportStartSettings();
}
