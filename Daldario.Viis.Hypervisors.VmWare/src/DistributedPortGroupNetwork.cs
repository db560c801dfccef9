/*
 * Loads a distributed port group from vCenter as a `Network`. One query reads its name, key and
 * config, and a second one, through `DistributedSwitch.Initialize`, loads the parent switch. The
 * display name joins the port group name with the switch name.
 */
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public class DistributedPortGroupNetwork : Network
    {
        public string PortGroupKey { get; }
        public DistributedSwitch ParentSwitch { get; }

        public static DistributedPortGroupNetwork Initialize(ManagedObjectReference portGroupNetworkReference, VCenterSession activeVCenterSession)
        {
            // A config without a `distributedVirtualSwitch` raises an `ArgumentException` naming
            // the port group key. `Single` throws unless exactly one object content comes back.
            return QueryBuilder.StartFromRootObject(portGroupNetworkReference)
                .SelectPropertyValues(VmWareObjectType.DistributedVirtualPortgroup, "name", "key", "config")
                .PerformQueryOn(activeVCenterSession)
                .Select(objectContent => new DistributedPortGroupNetwork(objectContent.GetPropertyValue<string>("name"), 
                                                                         objectContent.GetPropertyValue<string>("key"),
                                                                         DistributedSwitch.Initialize(objectContent.GetPropertyValue<DVPortgroupConfigInfo>("config").distributedVirtualSwitch ?? throw new ArgumentException($"Distributed switch is missing for distributed port group {objectContent.GetPropertyValue<string>("key")}"), activeVCenterSession),
                                                                         portGroupNetworkReference))
                .Single();
        }
        private DistributedPortGroupNetwork(string withNetworkName, string withPortGroupKey, DistributedSwitch ofVirtualSwitch, ManagedObjectReference networkReference) 
            : base(networkReference, CreatePrettifiedSwitchPortGroupName(withNetworkName, ofVirtualSwitch.Name))
        {
            PortGroupKey = withPortGroupKey;
            ParentSwitch = ofVirtualSwitch;
        }

        private static string CreatePrettifiedSwitchPortGroupName(string withNetworkName, string withSwitchName)
        {
            // The replace is ordinal and case-sensitive, so only lowercase "%2f" becomes a
            // backslash. For example, "VM%2fNet" on switch "DS1" gives "VM\Net (DS1)".
            return $"{withNetworkName.Replace("%2f", "\\")} ({withSwitchName})";
        }
    }
}
