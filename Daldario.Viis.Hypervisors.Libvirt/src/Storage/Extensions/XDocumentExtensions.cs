/*
 * Maps the type attribute on the root of a virsh pool dump to a LibvirtStoragePoolType. The match
 * is case-sensitive: "dir" gives DirectoryPool and "logical" gives LogicalVolumePool. Any other
 * value, a missing attribute or a document with no root gives Unknown instead of throwing.
 */
using System.Xml.Linq;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions.XDocumentParsing;

namespace Daldario.Viis.Hypervisors.Libvirt.Storage.Extensions
{
    public static class XDocumentExtensions
    {
        public static LibvirtStoragePoolType GetStoragePoolType(this XDocument virshPoolDump)
        {
            var storagePoolTypeAttribute = virshPoolDump.Root?.Attribute("type");
            if (storagePoolTypeAttribute == null)
            {
                return LibvirtStoragePoolType.Unknown;
            }

            return storagePoolTypeAttribute.Value switch
            {
                "dir" => LibvirtStoragePoolType.DirectoryPool,
                "logical" => LibvirtStoragePoolType.LogicalVolumePool,
                _ => LibvirtStoragePoolType.Unknown
            };
        }
    }
}
