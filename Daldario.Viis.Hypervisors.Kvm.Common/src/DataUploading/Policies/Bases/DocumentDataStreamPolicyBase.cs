/*
 * Base for policies that edit a stream as text. ApplyTo reads the whole stream with the deployment
 * document encoding and passes the string to the subclass's ModifyContent. It returns a new
 * MemoryStream, positioned at its start, that holds the re-encoded result.
 */
using System.IO;
using System.Text;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Interfaces;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Bases;

/// <summary>
/// Declares base class for data stream policies that can apply document-like modifications.
/// </summary>
public abstract class DocumentDataStreamPolicyBase : IDataStreamPolicy
{
    protected abstract string ModifyContent(string originalContent);

    public Stream ApplyTo(Stream originalDataStream)
    {
        var originalStreamReader =
            new StreamReader(originalDataStream, KvmDeploymentConstants.DocumentContentEncoding);
        // Reads from the stream's current position to its end, so the whole document is held in
        // memory.
        var originalFileContent = originalStreamReader.ReadToEnd();

        var modifiedFileContent = ModifyContent(originalFileContent);

        var resultStream = new MemoryStream(
            KvmDeploymentConstants.DocumentContentEncoding
                .GetBytes(modifiedFileContent));

        return resultStream;
    }
}
