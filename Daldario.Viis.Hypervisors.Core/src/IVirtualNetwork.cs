using System;

namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// A network of a host that SVM network adapters can be attached to; each hypervisor decides
    /// which networks are equal.
    /// </summary>
    public interface IVirtualNetwork : IIdentifiedEntity, INamedEntity, IEquatable<IVirtualNetwork>
    {
    }
}
