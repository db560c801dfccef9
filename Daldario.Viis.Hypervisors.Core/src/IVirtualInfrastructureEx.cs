using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// Represents connection to an infrastructure formed by virtual servers or clusters.
    /// </summary>
    public interface IVirtualInfrastructureEx : IConnectable, IIdentifiedEntity, INamedEntity
    {
        /// <summary>
        /// The type of virtualization infrastructure to connect.
        /// </summary>
        HypervisorType HypervisorType { get; }

        /// <summary>
        /// List of servers/clusters that are managed by the hypervisor.
        /// </summary>
        IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get; }
    }
}
