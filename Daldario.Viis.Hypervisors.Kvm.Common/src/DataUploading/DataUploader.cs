/*
 * Uploads a stream as a file on a KVM host over SSH. The source stream is opened by a factory when
 * the job runs and passed through an ordered sequence of stream policies. The result is written
 * under a random name in a staging directory and then moved onto the destination path, with
 * progress and cancellation carried through the upload callback. The two flag-based overloads only
 * build a policy list (none, or Unix line endings) and hand off to the sequence overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Interfaces;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Path = System.IO.Path;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;

/// <summary>
/// Static class encapsulating streams upload functionality to a remote KVM host.
/// </summary>
public static class DataUploader
{
    public static TaskJob<UnixPath> Upload(
        Func<Stream> getSourceDataStream,
        UnixPath destinationFilePath,
        ActiveKvmSessionBase activeKvmSession,
        bool fixLineEndings = false)
    {
        // The session supplies the connected SSH client and its SessionRootDirectory, which serves
        // as the staging directory.
        return activeKvmSession.ExecuteViaSsh(connectedSshClient => Upload(
            getSourceDataStream, destinationFilePath, activeKvmSession.SessionRootDirectory,
            connectedSshClient, fixLineEndings
                ? EnumerableEx.FromSingle(UnixLineEndingsPolicy.Get())
                : Enumerable.Empty<IDataStreamPolicy>()));
    }

    public static TaskJob<UnixPath> Upload(
        Func<Stream> getSourceDataStream,
        UnixPath destinationFilePath,
        UnixPath intermediateUploadingDirectoryPath,
        ISshClient connectedSshClient,
        bool fixLineEndings = false)
    {
        return Upload(getSourceDataStream, destinationFilePath, intermediateUploadingDirectoryPath,
            connectedSshClient, fixLineEndings
                ? new[] { UnixLineEndingsPolicy.Get() }
                : Enumerable.Empty<IDataStreamPolicy>());
    }

    public static TaskJob<UnixPath> Upload(
        Func<Stream> getSourceDataStream,
        UnixPath destinationFilePath,
        UnixPath intermediateUploadingDirectoryPath,
        ISshClient connectedSshClient,
        IEnumerable<IDataStreamPolicy> dataUploadingPolicySequence)
    {
        return TaskJob<UnixPath>.StartNew("File uploading on KVM host",
            (progressToken, cancellationToken) =>
            {
                // Creates the destination's parent directory before the transfer, so the final
                // move has somewhere to land.
                RemoteFileSystemManager.EnsureDirectoryExistsAt(UnixPath.GetDirectoryPath(destinationFilePath), connectedSshClient, true);

                // The factory is called only inside the job body, so the stream is opened and
                // disposed within the job.
                using var sourceStreamToTransfer = getSourceDataStream();

                // Policies are applied in order; with an empty sequence this is the source stream
                // itself.
                using var policyAppliedToTransferStream = sourceStreamToTransfer
                    .ApplyPolicySequence(dataUploadingPolicySequence);

                // A random file name gives each upload its own staging file, so name clashes
                // between uploads are unlikely.
                var intermediateFilePath =
                    UnixPath.Combine(intermediateUploadingDirectoryPath.AsString, Path.GetRandomFileName());

                connectedSshClient
                    .Upload(policyAppliedToTransferStream, intermediateFilePath.AsString,
                        currentProgress =>
                        {
                            progressToken.Progress = currentProgress;
                            // Returns false once cancellation has been requested; until then each
                            // progress value is forwarded to the job's progress token.
                            return !cancellationToken.IsCancellationRequested;
                        });

                // Checked after the transfer and before the move, so a cancellation request stops
                // the job before the destination is touched.
                cancellationToken.PerformCancellationIfRequested();

                // The destination only changes once the whole file is on the host.
                RemoteFileSystemManager.MoveFile(intermediateFilePath, destinationFilePath, connectedSshClient);

                return destinationFilePath;
            });
    }
}
