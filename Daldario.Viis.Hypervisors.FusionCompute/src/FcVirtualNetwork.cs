/*
 * Exposes a FusionCompute port group as a virtual network whose Id and Name come from the port
 * group's URN and name.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public class FcVirtualNetwork : IVirtualNetwork, IEquatable<IVirtualNetwork>
    {
        public string Id { get; }

        public string Name { get; }

        public PortGroupUrn PortGroupUrn { get; }

        public FcVirtualNetwork(PortGroupInfoDto portGroupInfo)
        {
            Id = portGroupInfo.Urn.AsString;
            Name = portGroupInfo.Name;
            PortGroupUrn = portGroupInfo.Urn;
        }

        /// <summary>
        /// Equality is by port group URN alone, compared with ==; null or any other network type
        /// yields false. GetHashCode uses the same URN, so equal networks hash alike.
        /// </summary>
        public bool Equals(IVirtualNetwork? other)
        {
            if (!(other is FcVirtualNetwork fcPortGroup))
                return false;

            return PortGroupUrn == fcPortGroup.PortGroupUrn;
        }

        public override int GetHashCode() => PortGroupUrn.GetHashCode();
    }
}
