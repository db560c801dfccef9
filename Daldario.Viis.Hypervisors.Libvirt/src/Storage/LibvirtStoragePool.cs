/*
 * Builds an immutable IVirtualDisk view of a libvirt storage pool from the pool's virsh XML dump.
 * CreateFromDump reads the name, the root path from target/path and the free space from the
 * available element, and takes the pool type from the root's type attribute. The pool name serves
 * as both Id and Name.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Libvirt.Storage.Extensions;

namespace Daldario.Viis.Hypervisors.Libvirt.Storage
{
    public class LibvirtStoragePool : IVirtualDisk
    {
        public static LibvirtStoragePool CreateFromDump(XDocument virshPoolDump)
        {
            var poolPath = virshPoolDump.SingleChild("target").SingleChild("path").Value;
            // TryParse's boolean result is discarded; on non-numeric text or an overflow the out
            // value is 0, which then goes through the positive-value helper.
            _ = long.TryParse(virshPoolDump.SingleChild("available").Value, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var freeSpaceParseResult);
            var freeSpace = global::Common.Utils.GetPositiveValueOrDefault(freeSpaceParseResult);
            return new LibvirtStoragePool(
                virshPoolDump.SingleChild("name").Value,
                virshPoolDump.GetStoragePoolType(),
                new UnixPath(poolPath), freeSpace
            );
        }

        public LibvirtStoragePool(string name, LibvirtStoragePoolType storagePoolType, UnixPath rootPath,
            long freeSpace)
        {
            // The pool name is the only identifier, so two pools with the same name get equal Ids.
            Id = name;
            Name = name;
            StoragePoolType = storagePoolType;
            RootPath = rootPath;
            FreeSpace = freeSpace;
        }

        public string Id { get; }
        public string Name { get; }

        public LibvirtStoragePoolType StoragePoolType { get; }

        /// <summary>
        /// Returns true for every version, including null, so any pool is accepted as a host for a
        /// new SVM.
        /// </summary>
        public bool CanHostSvm(Version versionOfNewSvm) => true;

        public long FreeSpace { get; }

        public UnixPath RootPath { get; }
    }
}
