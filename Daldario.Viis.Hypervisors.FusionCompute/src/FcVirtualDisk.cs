/*
 * Wraps a FusionCompute datastore as a platform-neutral virtual disk, copying its URN, name and
 * free space once at construction; nothing refreshes afterward, and CanHostSvm accepts every SVM
 * version.
 */
using System;
using Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public sealed class FcVirtualDisk : IVirtualDisk
    {
        public FcVirtualDisk(DatastoreInfoDto datastoreInfo)
        {
            Id = datastoreInfo.Urn.AsString;
            Name = datastoreInfo.Name;
            Urn = datastoreInfo.Urn;
            // Converts gigabytes to bytes; the long literal keeps the product 64-bit, so 10 GB
            // becomes 10 × 1073741824 = 10737418240 bytes.
            FreeSpace = datastoreInfo.FreeSizeGb.GetPositiveValueOrDefault(0) * (1024L * 1024 * 1024);
        }

        public string Id { get; }

        public string Name { get; }

        public long FreeSpace { get; }

        public DatastoreUrn Urn { get; }

        public bool CanHostSvm(Version versionOfNewSvm)
        {
            return true;
        }
    }
}
