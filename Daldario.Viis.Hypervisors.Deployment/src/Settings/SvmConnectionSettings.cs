using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The account used to log in to the security virtual machine over SSH.
/// </summary>
public class SvmConnectionSettings : CredentialSettings
{
    /// <summary>
    /// Name of the configuration account of the security virtual machine.
    /// </summary>
    public const string ConfigurationAccountName = "klconfig";

    private SvmConnectionSettings(string userName, string password) : base(null, userName, password)
    {
    }

    /// <summary>
    /// The configuration account as a newly deployed machine has it, with the given password.
    /// </summary>
    public static SvmConnectionSettings CreateDefaultForConfigurationAccount(string password) =>
        new(ConfigurationAccountName, password);

    /// <summary>
    /// The configuration account with the password it was configured with.
    /// </summary>
    public static SvmConnectionSettings CreateForConfigurationAccount(string password) =>
        new(ConfigurationAccountName, password);
}
