/*
 * Builds inventory views of a Xen session's original host: its writable storages, its virtual
 * machines, the pool's non-management networks and the host's free memory. Each query reads
 * references through XenAPI and wraps each one in a XenStorage, XenVirtualMachine or XenNetwork.
 * The wrapping goes through SelectNoThrow, whose error callback logs a warning naming the
 * reference that failed. Task registration works on the raw XenAPI session instead and throws on
 * failure.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    public static class SessionExtensions
    {
        /// <summary>
        /// The storages are reached through the original host's PBDs, so only storage repositories
        /// plugged into that host are considered.
        /// </summary>
        public static IEnumerable<XenStorage> GetWritableXenStorages(this XenSession currentSession, IComponentLogger logger)
        {
            var session = currentSession.CoreSession;
            var pbds = currentSession.OriginalHost?.PBDs;

            // A session with no original host, or a host without a PBD list, yields an empty
            // result instead of an exception.
            if (pbds == null)
            {
                return new XenStorage[0];
            }

            return pbds
                .SelectNoThrow(
                    pbdReference =>
                    {
                        var xenStorageReference = XenAPI.PBD.get_record(session, pbdReference).SR;
                        // A PBD with no SR reference maps to null, and the Where below drops it.
                        return xenStorageReference == null
                            ? null
                            : new XenStorage(xenStorageReference, session, logger);
                    },
                    (pbdReference, ex) => logger.Warn(ex, $"Failed to get pbd record: '{pbdReference.opaque_ref}'"))
                .Where(storage => storage != null && storage.IsWritable && storage.IsValid)
                .OrderBy(storage => !storage.IsShared)
                .ToArray();
        }

        public static IEnumerable<IVirtualMachine> SelectVirtualMachinesFromOriginalHost(this XenSession currentSession, IComponentLogger logger)
        {
            return currentSession.SelectVirtualMachineReferencesFromOriginalHost()
                .SelectNoThrow(virtualMachineReference => new XenVirtualMachine(virtualMachineReference, currentSession.CoreSession, logger),
                    (virtualMachineReference, ex) => logger.Warn(ex, $"Failed to initialize VM: '{virtualMachineReference.opaque_ref}'"));
        }

        public static XenAPI.XenRef<XenAPI.Task> RegisterNewTask(
            this XenAPI.Session currentSession,
            string taskName,
            IComponentLogger parentComponentLogger)
        {
            // The task is created with the given name and an empty description.
            var uploadImageTask = XenAPI.Task.create(currentSession, taskName, string.Empty);
            // A null reference is logged and turned into an exception, so callers always receive a
            // usable task reference.
            if (uploadImageTask == null)
            {
                parentComponentLogger.Error($"Fail to register task '{taskName}'");
                throw new System.NullReferenceException("Fail to create upload image task");
            }

            parentComponentLogger.Debug($"Task '{taskName}' has been successfully created");
            return uploadImageTask;
        }

        public static IEnumerable<IVirtualNetwork> GetNotManagementNetworks(this XenSession currentSession, IComponentLogger logger)
        {
            var session = currentSession.CoreSession;
            // Unlike the storage and VM queries, this reads every network known to the session,
            // not only those of the original host.
            return XenAPI.Network.get_all(session)
                .SelectNoThrow(
                    networkReference => new XenNetwork(networkReference, session),
                    (networkReference, ex) =>
                        logger.Warn(ex, $"Failed to initialize network: '{networkReference.opaque_ref}'"))
                .Where(network => !network.IsManagementNetwork)
                .ToList();
        }

        public static long GetAvailablePhysicalMemory(this XenSession session)
        {
            var host = session.OriginalHost;
            // Without an original host there are no metrics to read, so this throws instead of
            // returning a default.
            if (host == null)
            {
                throw new System.NullReferenceException(
                    "Failed to get available physical memory. OriginalHost of session is null.");
            }

            // The value comes from a fresh host_metrics record, so two calls can return different
            // amounts.
            var hostMetrics = XenAPI.Host_metrics.get_record(session.CoreSession, host.metrics);
            return hostMetrics.memory_free;
        }

        private static IEnumerable<XenAPI.XenRef<XenAPI.VM>> SelectVirtualMachineReferencesFromOriginalHost(
            this XenSession currentSession)
        {
            // The filters run in order: startable machines first, then the control-domain machine
            // is removed, then machines not linked to the original host are dropped. Distinct runs
            // last, after all filters.
            return XenAPI.VM.get_all(currentSession.CoreSession)
                .SelectStartableMachines(currentSession)
                .ExcludeControlDomainMachine(currentSession)
                .Filter(virtualMachine => virtualMachine.IsLinkedToOriginalHost(currentSession), currentSession)
                .Distinct();
        }
    }
}
