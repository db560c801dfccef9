using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    /// <summary>
    /// Connection settings of an OpenStack cloud: the Keystone address with the protocol to reach
    /// it by and the region whose endpoints are used.
    /// </summary>
    public class OpenStackConnectionSettings : VirtualInfrastructureConnectionSettings
    {
        public OpenStackConnectionSettings(ServiceAddress address, string protocol, string regionId, HypervisorType type,
            CredentialSettings credentialSettings)
            : base(address, type, credentialSettings)
        {
            Protocol = protocol;
            RegionId = regionId;
        }

        public string Protocol { get; }

        public string RegionId { get; }
    }
}
