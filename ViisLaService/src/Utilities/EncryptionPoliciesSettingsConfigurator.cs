using Configuration;

namespace ViisLaService.Utilities;

public static class EncryptionPoliciesSettingsConfigurator
{
    /// <summary>
    /// The provider argument is not read; the SSH encryption policies keep their defaults, which
    /// SSH.NET applies to every connection without a setup.
    /// </summary>
    public static void Configure(IConfigDataProvider configDataProvider)
    {
    }
}
