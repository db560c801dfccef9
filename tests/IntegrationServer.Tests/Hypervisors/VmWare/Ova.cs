/*
 * Builds a small OVA for deployment tests: a tar archive holding an OVF descriptor that names the
 * product and SvmDeployment.SvmVersion, a manifest of SHA-256 digests, and 200,000 random bytes as
 * the disk. The manifest is computed from the other two entries before it is added. The entries
 * are written descriptor first, then manifest, then disk.
 */
using System.Formats.Tar;
using System.Security.Cryptography;
using System.Text;

namespace IntegrationServer.Tests.Hypervisors.VmWare;

/// <summary>
/// A small SVM image: an OVA with its descriptor (product and memory), manifest and a disk.
/// </summary>
internal static class Ova
{
    /// <summary>
    /// Writes svm.ova into the given folder, replacing any file already there, and returns its
    /// path; the caller deletes the folder.
    /// </summary>
    public static string Create(string folder)
    {
        var files = new Dictionary<string, byte[]>
        {
            ["svm.ovf"] = Encoding.UTF8.GetBytes(
                $"""
                <Envelope xmlns="http://schemas.dmtf.org/ovf/envelope/1" xmlns:ovf="http://schemas.dmtf.org/ovf/envelope/1"
                          xmlns:rasd="http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_ResourceAllocationSettingData">
                  <References><File ovf:id="file1" ovf:href="svm-disk1.vmdk"/></References>
                  <VirtualSystem ovf:id="svm">
                    <ProductSection><Product>Light Agent SVM</Product><Version>{SvmDeployment.SvmVersion}</Version><FullVersion>KSV LightAgent SVM {SvmDeployment.SvmVersion}</FullVersion></ProductSection>
                    <VirtualHardwareSection>
                      <Item><rasd:ResourceType>4</rasd:ResourceType><rasd:VirtualQuantity>1024</rasd:VirtualQuantity></Item>
                      <Item><rasd:ElementName>Hard disk 1</rasd:ElementName><rasd:ResourceType>17</rasd:ResourceType></Item>
                      <Item><rasd:ElementName>Network adapter 1</rasd:ElementName><rasd:ResourceType>10</rasd:ResourceType></Item>
                    </VirtualHardwareSection>
                  </VirtualSystem>
                </Envelope>
                """),
            ["svm-disk1.vmdk"] = RandomNumberGenerator.GetBytes(200_000)
        };
        // Each manifest line is "SHA256(name)= HEX" with upper-case hex over the descriptor and
        // disk bytes; the manifest is added only after Select has run, so it does not list itself.
        files["svm.mf"] = Encoding.UTF8.GetBytes(string.Concat(files.Select(file => $"SHA256({file.Key})= {Convert.ToHexString(SHA256.HashData(file.Value))}\n")));

        var path = Path.Combine(folder, "svm.ova");
        // With leaveOpen false, disposing the writer also closes the file stream.
        using var tar = new TarWriter(File.Create(path), TarEntryFormat.Ustar, false);
        // The sort key gives .ovf 0, .mf 1 and anything else 2, so the descriptor leads the
        // archive and the manifest follows it.
        foreach (var file in files.OrderBy(file => Path.GetExtension(file.Key) switch { ".ovf" => 0, ".mf" => 1, _ => 2 }))
        {
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, file.Key) { DataStream = new MemoryStream(file.Value) });
        }

        return path;
    }
}
