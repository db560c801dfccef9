/*
 * Abstract base for infrastructure implementations that leaves identity, type and connection
 * handling to subclasses. ManagedHosts defaults to an empty sequence, so only infrastructures that
 * manage hosts need to override it.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Infrastructures.Model;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Deployment
{
    public abstract class HypervisorBase : IVirtualInfrastructureEx
    {
        public abstract string Id { get; }
        public abstract string Name { get; }
        public abstract HypervisorType HypervisorType { get; }

        public virtual IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get => Enumerable.Empty<IVirtualInfrastructureEx>(); }

        public abstract void Connect();

        public abstract bool IsConnected { get; }

        public abstract void Disconnect();

        public abstract void Dispose();
    }
}
