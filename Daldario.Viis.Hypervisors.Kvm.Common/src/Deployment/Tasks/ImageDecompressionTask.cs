/*
 * Runs a gz decompression script on the KVM host and follows it until it ends. Run starts TScript
 * with the compressed path, the target path and a script name chosen by the LVM flag, then reads
 * back the task directory. It polls a DecompressionTaskTracker for progress, cancellation and
 * timeout. Afterwards it checks for cancellation and errors, and it confirms the target exists
 * before setting DecompressedFilePath. The script log is always written to the debug log, and a
 * no-space error becomes a DiagnosticsException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks.Exceptions;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using static Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers.RemoteFileContentManager;
using static Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers.RemoteFileSystemManager;

namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks;

public class ImageDecompressionTask : IDeploymentTask
{
    private const string DecompressionCoreScriptName = "decompress_gz_core.sh";
    private const string DecompressionLvmScriptName = "decompress_gz_lvm.sh";
    private const string DecompressionLogFileName = "decompression_log";

    private static readonly TimeSpan TaskStatusPollingInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan DecompressionTaskTimeout = TimeSpan.FromMinutes(10);

    private readonly UnixPath _compressedFilePath;
    private readonly UnixPath _decompressedFilePath;
    private readonly ScriptsExecutionSessionBase _scriptsExecutionSession;
    private readonly IComponentLogger _logger;

    public ImageDecompressionTask(
        UnixPath compressedFilePath,
        UnixPath decompressedFilePath,
        ScriptsExecutionSessionBase scriptsExecutionSession,
        IComponentLogger parentComponentLogger)
    {
        _compressedFilePath = compressedFilePath;
        _decompressedFilePath = decompressedFilePath;
        _scriptsExecutionSession = scriptsExecutionSession;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// Set only after a successful run, once the target has been found on the host.
    /// </summary>
    public UnixPath DecompressedFilePath { get; private set; }

    public TaskJob Run<TScript>(bool isLvmStorage) where TScript : IScriptDeclaration<string>
    {
        return TaskJob.StartNew("GZ file decompression", (progressToken, cancellationToken) =>
        {
            // Stays null if RunScript throws, and the finally block still receives it.
            string decompressionTaskDirectoryPath = null;
            try
            {
                // TScript parses the script output into the remote task directory path that the
                // tracker reads.
                decompressionTaskDirectoryPath = _scriptsExecutionSession
                    .RunScript<TScript, string>(
                        _compressedFilePath.AsString,
                        _decompressedFilePath.AsString,
                        isLvmStorage ? DecompressionLvmScriptName : DecompressionCoreScriptName);

                var decompressionTaskTracker = new DecompressionTaskTracker(
                    decompressionTaskDirectoryPath, _scriptsExecutionSession);

                // Need this to wait subprocess that created in a working session for a few
                // seconds to make subprocess initialize itself and create my file
                // locks. We wait until file locks will be visible from the outer
                // session. After that there is no a need to wait for started
                // process. We need polling because if consider factors of
                // creation subprocess and creation a lock file, non-zero time
                // interval between them can be passed during decompression
                // process.
                var timer = new Stopwatch();
                timer.Start();
                // Waits up to 20 one-second attempts for the lock file to appear. Once it is seen,
                // the inner loop runs until the lock goes away, and setting pollAttempts to 0 ends
                // the outer loop. If the lock never appears, the loop gives up after about 20 s
                // and the checks below decide.
                var pollAttempts = 20;
                while (pollAttempts-- > 0)
                {
                    Thread.Sleep(TaskStatusPollingInterval);
                    while (decompressionTaskTracker.IsTaskRunning)
                    {
                        pollAttempts = 0;
                        if (cancellationToken.IsCancellationRequested)
                        {
                            // After the cancellation wait returns, the inner loop keeps polling
                            // until the lock file is gone.
                            decompressionTaskTracker.PerformCancellation(TimeSpan.FromMinutes(10));
                        }

                        progressToken.Progress = decompressionTaskTracker.Progress;
                        Thread.Sleep(TaskStatusPollingInterval);

                        // The timer starts before the first sleep, so the 10-minute limit covers
                        // the whole wait. It is checked only while the lock file exists.
                        if (timer.Elapsed > DecompressionTaskTimeout)
                        {
                            throw new TimeoutException(
                                $"{nameof(ImageDecompressionTask)}: Task failed due to timeout: {DecompressionTaskTimeout.TotalSeconds} sec.");
                        }
                    }
                }

                // Cancellation is checked first, then task errors; the result path is resolved
                // only when both pass.
                cancellationToken.PerformCancellationIfRequested();
                decompressionTaskTracker.ThrowIfTaskFailed();

                // GZ decompression task finished successfully - get resulting file
                DecompressedFilePath = GetDecompressedImageFilePathOrThrow(_scriptsExecutionSession);
            }
            catch (ImageDecompressionTaskException error) when (error.NoSpaceLeft)
            {
                // Only no-space failures are converted to a DiagnosticsException; the original
                // exception is passed in along with the problem code.
                throw new DiagnosticsException(ProblemCodes.NoSpaceLeft, error);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the script log is logged
                // whenever a task directory was returned.
                PostDecompressionStep(_scriptsExecutionSession, decompressionTaskDirectoryPath);
            }
        }, _logger);
    }

    private void PostDecompressionStep(ActiveKvmSessionBase activeKvmSession,
        Maybe<string> maybeDecompressionTaskDirectoryPath)
    {
        // Apply runs the body only when a task directory path is present.
        maybeDecompressionTaskDirectoryPath.Apply(decompressionTaskDirectoryPath =>
        {
            if (FileExists(UnixPath.Combine(decompressionTaskDirectoryPath, DecompressionLogFileName),
                    activeKvmSession))
            {
                var decompressionLog = ReadFileContent(
                    UnixPath.Combine(decompressionTaskDirectoryPath, DecompressionLogFileName), activeKvmSession);
                _logger.Debug(decompressionLog);
            }
        });
    }

    private UnixPath GetDecompressedImageFilePathOrThrow(ActiveKvmSessionBase activeKvmSession)
    {
        // The target may be a regular file or a block device, and either one counts as found.
        if (FileExistsAt(_decompressedFilePath, activeKvmSession)
            || BlockDeviceExistsAt(_decompressedFilePath, activeKvmSession))
        {
            return _decompressedFilePath;
        }

        throw new ImageDecompressionTaskException(
            $"Decompressed file path '{_decompressedFilePath}' was not found.");
    }
}
