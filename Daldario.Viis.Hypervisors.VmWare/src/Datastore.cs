/*
 * Wraps a vCenter datastore as an `IVirtualDisk`. It reads the datastore's summary once in the
 * constructor, so `Name` and `FreeSpace` are snapshots that are not refreshed.
 */
using System.Linq;
using static Daldario.Viis.Hypervisors.Common.Predicate;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.VmWare.Extensions;
using VimApi;


namespace Daldario.Viis.Hypervisors.VmWare
{
    public class Datastore : IVirtualDisk
    {
        private readonly VCenterSession _vCenterSession;

        public Datastore(Host host, ManagedObjectReference datastoreReference)
        {
            ManagedObjectReference = datastoreReference;
            // `GetProperty` needs both the reference and the session, so these two assignments
            // must come before the summary query.
            _vCenterSession = host.Session;
            var summary = this.GetProperty<DatastoreSummary>("summary");
            Name = summary.name;
            FreeSpace = summary.freeSpace;
        }

        public bool CanHostSvm(System.Version versionOfNewSvm)
        {
            // All datastores can host all svms;

            // Version compatibility is not checked here:
            // a datastore can't do that, because it knows nothing about the host;

            return AlwaysTrue.Invoke();
        }

        public string Id => ManagedObjectReference.Value;

        public string Name { get; }
        public long FreeSpace { get; }
        public ManagedObjectReference ManagedObjectReference { get; }

        private T GetProperty<T>(string propertyName)
        {
            // `Single` throws unless the query returns exactly one object content for this
            // reference.
            return QueryBuilder
                .StartFromRootObject(ManagedObjectReference)
                .SelectPropertyValues(VmWareObjectType.Datastore, propertyName)
                .PerformQueryOn(_vCenterSession)
                .Select(objectContent => objectContent.GetPropertyValue<T>(propertyName))
                .Single();
        }
    }
}
