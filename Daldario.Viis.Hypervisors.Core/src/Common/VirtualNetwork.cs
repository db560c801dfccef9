/*
 * Describes a virtual network by id and name. Equality accepts only another VirtualNetwork and
 * compares names with ordinal string equality, ignoring Id.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.Common;

public class VirtualNetwork : IVirtualNetwork
{
    public VirtualNetwork(string id, string networkName)
    {
        Id = id;
        Name = networkName;
    }

    public string Id { get; }
    public string Name { get; }

    public bool Equals(IVirtualNetwork? other)
    {
        return other is VirtualNetwork virtualNetworkOther && virtualNetworkOther.Name.Equals(Name);
    }
}
