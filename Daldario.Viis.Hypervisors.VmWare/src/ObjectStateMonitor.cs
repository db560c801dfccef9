/*
 * Watches chosen properties of one vSphere object through the session's property collector. The
 * constructor registers a filter for that object and property set. WaitForChanges blocks on
 * WaitForUpdatesEx and folds each reported change into a cached list, and GetChangedProperty reads
 * from that cache. Until a wait has returned true, reads give default. Dispose removes the filter,
 * and every call reads Service and Content from the session, so the session must stay connected.
 */
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public class ObjectStateMonitor : IDisposable
    {
        private readonly VCenterSession _vCenterSession;

        private ServiceContent Content => _vCenterSession.Content;

        private VimPortType Service => _vCenterSession.Service;

        private ManagedObjectReference? _changesFilter;
        private PropertyChange[]? _propertyChanges;
        /// <summary>
        /// Replaced on every non-null update set, even one that carries nothing for this monitor's
        /// filter.
        /// </summary>
        private string _version = string.Empty;

        public ObjectStateMonitor(
            VCenterSession vCenterSession,
            ManagedObjectReference tracedObject,
            PropertySpec properties)
        {
            // An empty selectSet keeps the filter on the traced object alone, with no traversal to
            // related objects.
            ObjectSpec objectSpec = new() { obj = tracedObject, skip = false, selectSet = Array.Empty<SelectionSpec>() };
            PropertyFilterSpec filterSpec = new()
            {
                objectSet = new[] { objectSpec },
                propSet = new[] { properties }
            };

            _vCenterSession = vCenterSession;
            _changesFilter = Service.CreateFilterAsync(Content.propertyCollector, filterSpec, false).GetResult();
        }

        public bool WaitForChanges(int timeoutSeconds)
        {
            return WaitForChanges(new WaitOptions { maxWaitSeconds = timeoutSeconds, maxWaitSecondsSpecified = true });
        }

        public T? GetChangedProperty<T>(string propertyName)
        {
            // Before any successful wait this yields default; afterwards First throws if
            // propertyName was never reported.
            var propertyChange = _propertyChanges?.First(pch => pch.name == propertyName);
            return propertyChange?.val != null
                ? (T)propertyChange.val
                : default;
        }

        public void Dispose()
        {
            // Repeated calls do nothing once the filter has been destroyed.
            if (_changesFilter is null)
            {
                return;
            }

            Service.DestroyPropertyFilterAsync(_changesFilter).GetResult();
            _changesFilter = null;
        }

        /// <summary>
        /// The first call passes an empty version string and gets the full current state; later calls
        /// pass the last returned version and wait for changes since it.
        /// </summary>
        private bool WaitForChanges(WaitOptions waitOptions)
        {
            UpdateSet result = Service
                .WaitForUpdatesExAsync(Content.propertyCollector, _version, waitOptions)
                .GetResult();

            if (result == null)
            {
                return false;
            }

            _version = result.version;

            // The collector can hold other filters, so only the entry whose reference matches this
            // monitor's filter by type and Value is used.
            var filterSet = result.filterSet?.FirstOrDefault(pfu => pfu.filter.type == _changesFilter!.type && pfu.filter.Value == _changesFilter.Value);
            if (filterSet == null)
            {
                return false;
            }

            // A later update carries only the properties that changed, so it is merged into the
            // ones already known.
            var changes = filterSet.objectSet[0].changeSet ?? Array.Empty<PropertyChange>();
            // For example, cached a=1, b=2 and incoming b=3 give a=1, b=3.
            _propertyChanges = (_propertyChanges ?? Array.Empty<PropertyChange>())
                .Where(previous => changes.All(change => change.name != previous.name))
                .Concat(changes)
                .ToArray();
            return true;
        }
    }
}
