/*
 * Loads a distributed virtual switch's name and UUID with one property query. The private
 * constructor means instances come only from `Initialize`.
 */
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public class DistributedSwitch
    {
        public string Name { get; }
        public string Id { get; }
        public static DistributedSwitch Initialize(ManagedObjectReference distributedSwitchReference, VCenterSession activeVCenterSession)
        {
            // `Id` is filled from the switch's `uuid`, not from the reference value. `Single`
            // throws unless exactly one result comes back.
            return QueryBuilder.StartFromRootObject(distributedSwitchReference)
                .SelectPropertyValues(VmWareObjectType.DistributedVirtualSwitch, "name", "uuid")
                .PerformQueryOn(activeVCenterSession)
                .Select(objectContent => new DistributedSwitch(objectContent.GetPropertyValue<string>("name"), objectContent.GetPropertyValue<string>("uuid")))
                .Single();
        }
        private DistributedSwitch(string name, string id)
        {
            Name = name;
            Id = id;
        }
    }
}
