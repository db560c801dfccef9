/*
 * Classifies XenAPI storage repositories and refreshes them. IsWritable checks the SR type against
 * a fixed list, and GetFreeSpace derives free bytes from the SR's size and utilisation.
 * UpdateStorageFields runs an SR update task and waits for it up to a timeout, so callers can read
 * fresh values afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    internal static class StorageExtensions
    {
        /// <summary>
        /// Lowercase SR type names counted as writable; any type not listed here makes IsWritable
        /// return false.
        /// </summary>
        private static readonly IEnumerable<string> StorageTypes = new[]
        {
            "cslg",
            "ebs",
            "egenera",
            "equal",
            "ext",
            "iscsi",
            "local",
            "lvm",
            "lvmofc",
            "lvmohba",
            "lvmoiscsi",
            "netapp",
            "nfs",
        };

        public static bool IsWritable(this XenAPI.SR storage)
        {
            // The type is lowercased before lookup, so "NFS" matches "nfs"; a null type is not
            // writable.
            return storage.type != null && StorageTypes.Contains(storage.type.ToLowerInvariant());
        }

        public static long GetFreeSpace(this XenAPI.SR storage)
        {
            var physicalSize = global::Common.Utils.GetPositiveValueOrDefault(storage.physical_size, 0L, 0L);
            var physicalUtilisation = global::Common.Utils.GetPositiveValueOrDefault(storage.physical_utilisation, 0L, 0L);
            // If the helper changed either raw value, the figures are not trusted and free space
            // is 0. Otherwise the result is size minus utilisation, passed through the same
            // helper. For example, size 100 and utilisation 30 give 70.
            return physicalSize != storage.physical_size || physicalUtilisation != storage.physical_utilisation
                ? 0
                : global::Common.Utils.GetPositiveValueOrDefault(physicalSize - physicalUtilisation, 0L, 0L);
        }

        public static bool UpdateStorageFields(
            this XenAPI.XenRef<XenAPI.SR> storageReference,
            XenAPI.Session currentSession,
            TimeSpan withTimeout)
        {
            // async_update only starts the refresh; XenTaskHandler tracks the returned task on the
            // same session.
            var updateTask = new XenTaskHandler(XenAPI.SR.async_update(currentSession, storageReference), currentSession);
            updateTask.WaitCompletion(withTimeout);
            // A failed task rethrows its exception to the caller. A task that neither failed nor
            // completed within the timeout returns false instead.
            if (updateTask.IsFailed())
            {
                throw updateTask.Exception;
            }

            return updateTask.IsCompleted();
        }
    }
}
