/*
 * Builds OVA archives on the fly, each a ustar tar holding a descriptor, a manifest of SHA-256
 * sums and a disk. It checks that OvaPackage reads the good archive's files, and rejects a disk
 * that no longer matches the manifest, a damaged tar header and a missing file, each with its own
 * failure type or exception.
 */
using System.Formats.Tar;
using System.Security.Cryptography;
using System.Text;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.ImageValidation.OvaValidation;
using Xunit;

namespace IntegrationServer.Tests.Hypervisors;

public class OvaPackageTests
{
    [Fact]
    public void ReadsAnOvaWhoseManifestMatchesAndRefusesCorruptedOnes()
    {
        var folder = Directory.CreateTempSubdirectory("ova-").FullName;
        // The descriptor refers to svm.vmdk, the name the disk entry gets in the archive.
        var descriptor = Encoding.UTF8.GetBytes("<Envelope><References><File ovf:href=\"svm.vmdk\"/></References></Envelope>");
        var disk = RandomNumberGenerator.GetBytes(1500);
        // The manifest lists the descriptor and the disk as "SHA256(name)= hex" lines; the
        // manifest itself is not listed.
        var manifest = $"SHA256(svm.ovf)= {Hex(descriptor)}\nSHA256(svm.vmdk)= {Hex(disk)}\n";

        var package = new OvaPackage(Ova(folder, "good.ova", descriptor, disk, manifest), new FileExistanceDetector());

        // ReadBytes(10_000) asks for more than either content holds, so the whole stream is
        // compared.
        Assert.Equal(descriptor, new BinaryReader(package.DescriptorFile.ContentStream).ReadBytes(10_000));
        Assert.Equal(("svm.vmdk", 1500L), (package.DiskImageFile.Name, package.DiskImageFile.Size));
        Assert.Equal(disk, new BinaryReader(package.DiskImageFile.ContentStream).ReadBytes(10_000));

        var changedDisk = (byte[])disk.Clone();
        // Flipping the lowest bit of byte 700 keeps the size at 1500 but changes the hash, so only
        // the manifest check can catch it.
        changedDisk[700] ^= 1;
        Assert.Equal(ValidationFailureType.UnsupportedOrCorruptedManifestFile, Assert.Throws<OvaValidationException>(
            () => new OvaPackage(Ova(folder, "changed.ova", descriptor, changedDisk, manifest), new FileExistanceDetector())).FailureType);
        var brokenTar = File.ReadAllBytes(Path.Combine(folder, "good.ova"));
        // Byte 10 lies in the 100-byte name field of the first ustar header, so the header no
        // longer matches its stored checksum and the failure is TarCorruption.
        brokenTar[10] ^= 1;
        File.WriteAllBytes(Path.Combine(folder, "broken.ova"), brokenTar);
        Assert.Equal(ValidationFailureType.TarCorruption, Assert.Throws<OvaValidationException>(
            () => new OvaPackage(Path.Combine(folder, "broken.ova"), new FileExistanceDetector())).FailureType);
        Assert.Throws<FileNotFoundException>(() => new OvaPackage(Path.Combine(folder, "none.ova"), new FileExistanceDetector()));
    }

    /// <summary>
    /// Lowercase hex of the SHA-256 digest, the form the manifest lines use.
    /// </summary>
    private static string Hex(byte[] data) => Convert.ToHexStringLower(SHA256.HashData(data));

    private static string Ova(string folder, string name, byte[] descriptor, byte[] disk, string manifest)
    {
        var path = Path.Combine(folder, name);
        // Entries are written in the order descriptor, manifest, disk. Disposing the writer at the
        // end of the method finishes the archive and closes the file before the caller opens it.
        using var writer = new TarWriter(File.Create(path), TarEntryFormat.Ustar);
        foreach (var (file, content) in new[] { ("svm.ovf", descriptor), ("svm.mf", Encoding.UTF8.GetBytes(manifest)), ("svm.vmdk", disk) })
        {
            writer.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, file) { DataStream = new MemoryStream(content) });
        }

        return path;
    }
}
