using System;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using VimApi;

namespace Daldario.Viis.Hypervisors.VmWare
{
    /// <summary>
    /// Owns one property filter on the session's property collector; Dispose destroys it, and a
    /// second Dispose does nothing.
    /// </summary>
    public class ObjectStateMonitor : IDisposable
    {
        private readonly VCenterSession _vCenterSession;

        private ServiceContent Content => _vCenterSession.Content;

        private VimPortType Service => _vCenterSession.Service;

        private ManagedObjectReference? _changesFilter;
        private PropertyChange[]? _propertyChanges;

        public ObjectStateMonitor(
            VCenterSession vCenterSession,
            ManagedObjectReference tracedObject,
            PropertySpec properties)
        {
            // skip = false so the traced object's own properties are reported, and an empty
            // selectSet means no traversal to other objects.
            ObjectSpec objectSpec = new() { obj = tracedObject, skip = false, selectSet = Array.Empty<SelectionSpec>() };
            PropertyFilterSpec filterSpec = new()
            {
                objectSet = new[] { objectSpec },
                propSet = new[] { properties }
            };

            _vCenterSession = vCenterSession;
            // The filter is created before any wait, so changes made after construction are
            // reported by the first WaitForChanges call.
            _changesFilter = Service.CreateFilterAsync(Content.propertyCollector, filterSpec, false).GetResult();
        }

        public bool WaitForChanges(int timeoutSeconds)
        {
            return WaitForChanges(new WaitOptions { maxWaitSeconds = timeoutSeconds });
        }

        /// <summary>
        /// Reads only from the last successful wait; before any wait it returns default. First
        /// throws if the property is absent from the change set.
        /// </summary>
        public T? GetChangedProperty<T>(string propertyName)
        {
            var propertyChange = _propertyChanges?.First(pch => pch.name == propertyName);
            return propertyChange?.val != null
                ? (T)propertyChange.val
                : default;
        }

        public void Dispose()
        {
            if (_changesFilter is null)
            {
                return;
            }

            Service.DestroyPropertyFilterAsync(_changesFilter).GetResult();
            _changesFilter = null;
        }

        /// <summary>
        /// An empty version string asks for the full current state on each call rather than changes
        /// since a previous version.
        /// </summary>
        private bool WaitForChanges(WaitOptions waitOptions)
        {
            UpdateSet result = Service
                .WaitForUpdatesExAsync(Content.propertyCollector, string.Empty, waitOptions)
                .GetResult();

            // A null update set means the wait timed out without changes, so any earlier change
            // set is kept.
            if (result == null)
            {
                return false;
            }

            // The collector is shared by the whole session, so updates are matched to this filter
            // by both type and value.
            var filterSet = result.filterSet.First(pfu => pfu.filter.type == _changesFilter!.type && pfu.filter.Value == _changesFilter.Value);
            _propertyChanges = filterSet.objectSet[0].changeSet;
            return true;
        }
    }
}
