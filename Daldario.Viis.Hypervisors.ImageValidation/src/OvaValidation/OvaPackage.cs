/*
 * Opens an OVA archive, indexes its packed files through TarReader, and picks out the descriptor,
 * the manifest, and an optional certificate and disk image by type. The constructor checks in
 * order: the file exists, there is exactly one descriptor and one manifest, and each manifest line
 * matches the digest of the file it names. Any failure throws, so a constructed object has passed
 * every check. Content streams are rewound after each read, so later readers start from the
 * beginning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.ImageValidation.OvaValidation
{
    /// <summary>
    /// An OVA package read in place: its descriptor, manifest, certificate and disk image. Every
    /// file that the manifest lists ("SHA256(name)= hex" or "SHA1(name)= hex") must be in the package
    /// with that digest; otherwise the package is refused.
    /// </summary>
    public class OvaPackage
    {
        /// <summary>
        /// A line matches only in the form ALGO(name)= hexdigits, with optional spaces around '=',
        /// and a name cannot contain ')'. For example, "SHA256(disk1.vmdk)= 3fa0" gives algorithm
        /// SHA256, name disk1.vmdk and digest 3fa0.
        /// </summary>
        private static readonly Regex ManifestLineRegex =
            new(@"^(?<algorithm>SHA1|SHA256|SHA512)\((?<name>[^)]+)\)\s*=\s*(?<digest>[0-9a-fA-F]+)\s*$", RegexOptions.CultureInvariant);

        public OvaPackage(string ovaFilePath, IFileExistanceDetector fileExistanceDetector)
        {
            if (!fileExistanceDetector.IsExist(ovaFilePath))
            {
                throw new FileNotFoundException("OVA package is not found", ovaFilePath);
            }

            PackedFiles = TarReader.ExtractPackedFileDescriptors(ovaFilePath);
            DescriptorFile = SingleOfType(PackedFileType.PackageDescriptor);
            ManifestFile = SingleOfType(PackedFileType.Manifest);
            // The certificate and the disk image are optional; if several of a type exist, the
            // first is taken.
            CertificateFile = PackedFiles.FirstOrDefault(file => file.Type == PackedFileType.Certificate);
            DiskImageFile = PackedFiles.FirstOrDefault(file => file.Type == PackedFileType.DiskImage);

            VerifyManifest();
        }

        public IReadOnlyList<PackedFileInfo> PackedFiles { get; }

        public PackedFileInfo DescriptorFile { get; }

        public PackedFileInfo ManifestFile { get; }

        public PackedFileInfo? CertificateFile { get; }

        public PackedFileInfo? DiskImageFile { get; }

        private PackedFileInfo SingleOfType(PackedFileType type)
        {
            var files = PackedFiles.Where(file => file.Type == type).ToArray();
            if (files.Length != 1)
            {
                throw new OvaValidationException(ValidationFailureType.UnsupportedOrCorruptedManifestFile);
            }

            return files[0];
        }

        private void VerifyManifest()
        {
            // Split on '\n' and trimmed, so CRLF endings and blank lines are tolerated.
            var lines = new StreamReader(ManifestFile.ContentStream).ReadToEnd()
                .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // Rewound so the manifest can be read again later.
            ManifestFile.ContentStream.Position = 0;

            foreach (var line in lines)
            {
                var match = ManifestLineRegex.Match(line);
                // File names are compared exactly, including case.
                var file = match.Success ? PackedFiles.FirstOrDefault(f => f.Name == match.Groups["name"].Value) : null;
                // An unmatched line, a name missing from the package, or a wrong digest rejects
                // the whole package. Case is ignored because ToHexString returns upper-case hex.
                if (file == null || !string.Equals(ComputeDigest(match.Groups["algorithm"].Value, file.ContentStream),
                        match.Groups["digest"].Value, StringComparison.OrdinalIgnoreCase))
                {
                    throw new OvaValidationException(ValidationFailureType.UnsupportedOrCorruptedManifestFile);
                }
            }
        }

        private static string ComputeDigest(string algorithm, Stream content)
        {
            using HashAlgorithm hashAlgorithm = algorithm switch
            {
                "SHA1" => SHA1.Create(),
                "SHA512" => SHA512.Create(),
                _ => SHA256.Create()
            };
            // Hashes from the stream's current position, so the stream must be at its start.
            var digest = hashAlgorithm.ComputeHash(content);
            // Rewound so the file can be hashed or read again, for example when the manifest lists
            // it twice.
            content.Position = 0;
            return Convert.ToHexString(digest);
        }
    }
}
