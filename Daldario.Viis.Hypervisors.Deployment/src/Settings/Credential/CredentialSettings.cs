using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Deployment.Settings.Credential;

/// <summary>
/// Describes the account used to log in to a hypervisor or to a security virtual machine.
/// </summary>
public class CredentialSettings : SimplexSettings
{
    public CredentialSettings(string? domain, string userName, string password)
    {
        Domain = domain;
        UserName = userName;
        Password = password;
    }

    public string? Domain { get; }

    public string UserName { get; }

    [JsonIgnore]
    public string Password { get; }
}
