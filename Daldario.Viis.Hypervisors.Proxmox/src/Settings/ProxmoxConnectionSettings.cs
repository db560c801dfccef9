using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Proxmox.Settings
{
    /// <summary>
    /// Connection settings of a Proxmox host: its address (the API port, if any) and the account
    /// used both for the API and for SSH.
    /// </summary>
    public class ProxmoxConnectionSettings : VirtualInfrastructureConnectionSettings
    {
        public ProxmoxConnectionSettings(ServiceAddress address, CredentialSettings credentialSettings)
            : base(address, HypervisorType.Proxmox, credentialSettings)
        {
        }
    }
}
