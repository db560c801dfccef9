using System.IO;

namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    /// <summary>
    /// One file packed in an OVA package; its kind follows from its extension.
    /// </summary>
    public class PackedFileInfo
    {
        public PackedFileInfo(string name, SubFileStream contentStream)
        {
            Name = name;
            ContentStream = contentStream;
            Type = Path.GetExtension(name).ToLowerInvariant() switch
            {
                ".ovf" => PackedFileType.PackageDescriptor,
                ".mf" => PackedFileType.Manifest,
                ".cert" => PackedFileType.Certificate,
                ".vmdk" => PackedFileType.DiskImage,
                _ => PackedFileType.Undefined
            };
        }

        public string Name { get; }

        public long Size => ContentStream.Length;

        public PackedFileType Type { get; }

        public Stream ContentStream { get; }
    }
}
