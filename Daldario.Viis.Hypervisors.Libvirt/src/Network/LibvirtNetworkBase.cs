/*
 * Base for libvirt networks, where the name doubles as the Id. Equals matches only another
 * LibvirtNetworkBase with the same case-sensitive Name and the same NetworkType, so an adapter and
 * a named network sharing a name are not equal.
 */
using System;
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Libvirt.Network
{
    public abstract class LibvirtNetworkBase : IVirtualNetwork
    {
        protected LibvirtNetworkBase(string name, LibvirtNetworkType networkType)
        {
            Id = name;
            Name = name;
            NetworkType = networkType;
        }

        public string Id { get; }
        public string Name { get; }
        public LibvirtNetworkType NetworkType { get; }

        public bool Equals(IVirtualNetwork other)
        {
            return other is LibvirtNetworkBase o
                && o.Name.Equals(Name) && o.NetworkType == NetworkType;
        }
    }
}
