using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;

/// <summary>
/// Where and how to connect to a virtual infrastructure: its address, its kind and the account.
/// </summary>
public class VirtualInfrastructureConnectionSettings
{
    public VirtualInfrastructureConnectionSettings(ServiceAddress address, HypervisorType type, CredentialSettings credentialSettings)
    {
        Address = address;
        Type = type;
        CredentialSettings = credentialSettings;
    }

    public ServiceAddress Address { get; }

    public HypervisorType Type { get; }

    public CredentialSettings CredentialSettings { get; }

    /// <summary>
    /// The same settings for another address of the infrastructure.
    /// </summary>
    public VirtualInfrastructureConnectionSettings CopyWith(ServiceAddress address) => new(address, Type, CredentialSettings);
}
