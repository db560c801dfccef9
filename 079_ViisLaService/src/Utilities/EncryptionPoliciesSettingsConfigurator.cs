using Configuration;
using Renci.SshNet;
using Renci.SshNet.Interactive;

namespace ViisLaService.Utilities;

public static class EncryptionPoliciesSettingsConfigurator
{
    /// <summary>
    /// The provider argument is not read; the settings are built with their defaults.
    /// </summary>
    public static void Configure(IConfigDataProvider configDataProvider)
    {
        EncryptionPolicies.Setup(new EncryptionPoliciesSettings());
    }
}
