/*
 * Represents a vSphere network as an IVirtualNetwork, keeping its managed object reference and
 * display name; the reference's Value serves as Id.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class Network : IVirtualNetwork
    {
        public Network(ManagedObjectReference networkReference, string networkName)
        {
            ManagedObjectReference = networkReference;
            Name = networkName;
        }

        public string Id => ManagedObjectReference.Value;

        public string Name { get; }

        public ManagedObjectReference ManagedObjectReference { get; }

        /// <summary>
        /// Only another Network can be equal, and the decision rests on its reference alone; Name
        /// plays no part.
        /// </summary>
        public bool Equals(IVirtualNetwork? other)
            => other is Network network && ManagedObjectReference.IsEqual(network.ManagedObjectReference);

        /// <summary>
        /// Name is left out of the hash as well.
        /// </summary>
        public override int GetHashCode()
        {
            return 
                17
                + 23 * ManagedObjectReference.type.GetHashCode()
                + 23 * ManagedObjectReference.Value.GetHashCode();
        }
    }
}
