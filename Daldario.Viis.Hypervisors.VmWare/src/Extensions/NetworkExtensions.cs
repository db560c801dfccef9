/*
 * Tells whether a network reference is an uplink port group on a distributed switch. Only
 * references of the distributed port group type are checked, and for those any tag whose key
 * matches the uplink tag decides it; both comparisons ignore case. Every other type returns false
 * without reading tags.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System;
    using System.Linq;

    using VimApi;

    public static class NetworkExtensions
    {
        private const string DistributedVirtualPortGroupClassName = "DistributedVirtualPortgroup";

        private const string UplinkTagName = "system/dvs.uplinkPG";

        public static bool IsUplinkPortGroup(this ManagedObjectReference networkReference, Tag[] tags)
        {
            if (networkReference.type.Equals(DistributedVirtualPortGroupClassName, StringComparison.OrdinalIgnoreCase))
            {
               return tags.Any(tag => tag.key.Equals(UplinkTagName, StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }
    }
}
