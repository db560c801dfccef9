/*
 * Connection settings for a libvirt host: a server address and credentials, with the hypervisor
 * type always fixed to Libvirt through the base constructor.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    // ReSharper disable once UnusedType.Global
    public class LibvirtConnectionSettings : VirtualInfrastructureConnectionSettings
    {
        public LibvirtConnectionSettings(
            ServiceAddress serverAddress,
            CredentialSettings credentialSettings)
            : base(serverAddress, HypervisorType.Libvirt, credentialSettings)
        {
        }
    }
}
