/*
 * Takes a snapshot of one Xen storage repository for the hypervisor-neutral IVirtualDisk
 * interface. The constructor first asks XenAPI to refresh the SR and then reads its record once,
 * fixing name, sharing, writability and free space at that moment. A refresh that fails marks the
 * storage invalid, while a refresh that only times out keeps it valid. The SR reference itself is
 * kept only as its opaque string and rebuilt on demand.
 */
using System;
using System.Linq;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Xen
{
    public class XenStorage : IVirtualDisk
    {
        private readonly string _opaqueRef;

        public string Id { get; }
        public string Name { get; }
        public long FreeSpace { get; }
        public bool IsWritable { get; }
        public bool IsShared { get; }
        public bool IsValid { get; }

        public XenStorage(
            XenAPI.XenRef<XenAPI.SR> storageReference,
            XenAPI.Session currentSession,
            IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(typeof(XenStorage));
            _opaqueRef = storageReference.opaque_ref;
            // The storage counts as valid unless one of the catch blocks below clears the flag.
            IsValid = true;
            try
            {
                // The refresh gets a one-second timeout; a false result only logs a warning and
                // the old record values are used.
                if (!storageReference.UpdateStorageFields(currentSession, TimeSpan.FromSeconds(1)))
                {
                    logger.Warn($"Unable to complete update the storage fields of an SR: {_opaqueRef} during timeout, will continue work for backward compatibility.");
                }
            }
            catch (XenTaskException ex) when (ex.ErrorInfo.Any(x => x == "SR_HAS_NO_PBDS"))
            {
                logger.Warn($"Unable to update the storage fields of an SR: {_opaqueRef}, the SR might have no PBDs attached");
                IsValid = false;
            }
            catch (Exception ex)
            {
                logger.Warn($"Unknown exception while updating the storage fields of an SR {_opaqueRef}: {ex}");
                IsValid = false;
            }


            // The record is read even after a failed refresh, so an invalid storage still gets its
            // fields, and a failure here propagates out of the constructor.
            var storage = XenAPI.SR.get_record(currentSession, storageReference);

            Id = storage.uuid;
            Name = storage.name_label;
            // More than one PBD means several hosts plug this SR. A null PBD list makes the lifted
            // comparison false, so a single or missing PBD means not shared.
            IsShared = storage.PBDs?.Count > 1;
            IsWritable = storage.IsWritable();
            FreeSpace = storage.GetFreeSpace();
        }

        public bool CanHostSvm(Version versionOfNewSvm)
        {
            // The SVM version is ignored; only shared storage is accepted.
            return IsShared;
        }

        public XenAPI.XenRef<XenAPI.SR> GetReference()
        {
            // A new reference is built each call from the stored opaque string, so no session
            // state is held here.
            return XenAPI.XenRef<XenAPI.SR>.Create(_opaqueRef);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
