/*
 * Reads the state of a remote decompression task from files in its task directory. The lock file's
 * presence means the task is running. The status file holds 'starting', a progress string such as
 * '42%', or a final status. Two error files hold launch and process errors. Status reads poll the
 * file until it is non-blank, and cancellation writes a request file and then waits for a final
 * status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks.Exceptions;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using static Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers.RemoteFileContentManager;
using static Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers.RemoteFileSystemManager;

namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks;

/// <summary>
/// Class that tracks the state of a decompression script task by the files kept in its remote task directory.
/// </summary>
public class DecompressionTaskTracker
{
    /// <summary>
    /// Final statuses: any of them makes progress report 100 and ends the cancellation wait, so
    /// failed or completed also stop that wait.
    /// </summary>
    private static readonly HashSet<string> TaskCompletedStatuses = new()
    {
        TaskCompletionStatus,
        TaskFailureStatus,
        TaskCancellationStatus
    };

    private const string LockFileName = "decompress_lock";
    private const string ProgressFileName = "decompress_status";
    private const string CancellationRequestFileName = "decompress_cancel_request";
    private const string LaunchErrorsFileName = "launch_errors";
    private const string ProcessErrorsFileName = "decompress_errors";

    private const string TaskStartingStatus = "starting";
    private const string TaskCompletionStatus = "completed";
    private const string TaskFailureStatus = "failed";
    private const string TaskCancellationStatus = "cancelled";

    private const int ZeroPercent = 0;
    private const int OneHundredPercent = 100;

    /// <summary>
    /// Limits a single status read; each retry waits StatusFileAccessInterval, and the cancellation
    /// wait polls every CancellationStatusPollInterval.
    /// </summary>
    private static readonly TimeSpan StatusWaitTimeout = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan StatusFileAccessInterval = TimeSpan.FromMilliseconds(10);
    private static readonly TimeSpan CancellationStatusPollInterval = TimeSpan.FromMilliseconds(100);

    private const string ProgressValueGroupName = "progress";

    /// <summary>
    /// Captures the digits before '%': a status of '42%' gives 42.
    /// </summary>
    private static readonly string TaskProgressPattern = $"(?<{ProgressValueGroupName}>\\d+)%";

    private static readonly Regex TaskProgressRegex =
        new(TaskProgressPattern, RegexOptions.CultureInvariant);

    private readonly ActiveKvmSessionBase _activeKvmSession;

    public DecompressionTaskTracker(string decompressionTaskDirectoryPath, ActiveKvmSessionBase activeKvmSession)
    {
        _activeKvmSession = activeKvmSession;

        LockFilePath = UnixPath.Combine(decompressionTaskDirectoryPath, LockFileName);
        ProgressFilePath = UnixPath.Combine(decompressionTaskDirectoryPath, ProgressFileName);
        CancellationRequestFilePath = UnixPath.Combine(decompressionTaskDirectoryPath, CancellationRequestFileName);
        LaunchErrorsFilePath = UnixPath.Combine(decompressionTaskDirectoryPath, LaunchErrorsFileName);
        ProcessErrorsFilePath = UnixPath.Combine(decompressionTaskDirectoryPath, ProcessErrorsFileName);
    }

    public bool IsTaskRunning => FileExistsAt(LockFilePath, _activeKvmSession);

    /// <summary>
    /// Each read goes to the host and can block for up to StatusWaitTimeout while the status file
    /// is blank.
    /// </summary>
    public int Progress => GetTaskProgress();

    /// <summary>
    /// Attempts to cancel gz decompression task: puts cancellation request file next to lock file, waits for cancelled task status.
    /// </summary>
    /// <param name="timeout">Task status wait timeout</param>
    public void PerformCancellation(TimeSpan timeout)
    {
        // The request file is written first; the wait then returns on any final status or throws
        // TimeoutException.
        CreateCancellationRequestFile();
        WaitForCancelledTaskStatus(timeout);
    }

    /// <summary>
    /// Checks in order: launch errors, then process errors (only if that file exists), then a
    /// 'failed' status. The first one found throws, using its text as the message.
    /// </summary>
    public void ThrowIfTaskFailed()
    {
        var launchErrors = ReadFileContent(LaunchErrorsFilePath, _activeKvmSession);
        if (!string.IsNullOrWhiteSpace(launchErrors))
        {
            throw new ImageDecompressionTaskException(launchErrors);
        }

        if (FileExists(ProcessErrorsFilePath, _activeKvmSession))
        {
            var processErrors = ReadFileContent(ProcessErrorsFilePath, _activeKvmSession);
            if (!string.IsNullOrWhiteSpace(processErrors))
            {
                throw new ImageDecompressionTaskException(processErrors);
            }
        }

        var exitCode = ReadFileContent(ProgressFilePath, _activeKvmSession);
        if (exitCode.Equals(TaskFailureStatus, StringComparison.Ordinal))
        {
            throw new ImageDecompressionTaskException("Decompression task finished with unknown errors.");
        }
    }

    private UnixPath LockFilePath { get; }
    private UnixPath ProgressFilePath { get; }
    private UnixPath CancellationRequestFilePath { get; }
    private UnixPath LaunchErrorsFilePath { get; }

    private UnixPath ProcessErrorsFilePath { get; }

    /// <summary>
    /// Maps the status: 'starting' gives 0, any final status gives 100, and 'N%' gives N capped at
    /// 100, so '130%' gives 100. Any other text throws NotSupportedException.
    /// </summary>
    private int GetTaskProgress()
    {
        var taskStatus = GetTaskStatus();
        if (taskStatus.Equals(TaskStartingStatus, StringComparison.Ordinal))
        {
            return ZeroPercent;
        }

        if (IsTaskCompleted(taskStatus))
        {
            return OneHundredPercent;
        }

        if (!TaskProgressRegex.IsMatch(taskStatus))
        {
            throw new NotSupportedException($"Unsupported progress file content for parsing: {taskStatus}");
        }

        // Match takes the first 'N%' in the status, so '12% 40%' yields 12.
        return Math.Min(
            Convert.ToInt32(
                TaskProgressRegex
                    .Match(taskStatus)
                    .GetValueOfGroup(ProgressValueGroupName)),
            OneHundredPercent);
    }

    /// <summary>
    /// Re-reads the status file every 10 ms until it has non-blank text. Once StatusWaitTimeout has
    /// passed it throws TimeoutException.
    /// </summary>
    private string GetTaskStatus()
    {
        var status = string.Empty;
        var timer = new Stopwatch();
        timer.Start();
        while (string.IsNullOrWhiteSpace(status))
        {
            status = ReadFileContent(ProgressFilePath, _activeKvmSession);
            Thread.Sleep(StatusFileAccessInterval);

            if (timer.Elapsed > StatusWaitTimeout)
            {
                throw new TimeoutException(
                    $"{nameof(DecompressionTaskTracker)}: Get task status failed due to timeout: {StatusWaitTimeout.TotalSeconds} sec.");
            }
        }

        return status;
    }

    private void CreateCancellationRequestFile()
    {
        CreateEmptyFile(CancellationRequestFilePath, _activeKvmSession, true);
    }

    /// <summary>
    /// The timeout is checked between polls. Each GetTaskStatus call can itself wait up to
    /// StatusWaitTimeout, so the whole call can run past the given timeout.
    /// </summary>
    private void WaitForCancelledTaskStatus(TimeSpan timeout)
    {
        var timer = new Stopwatch();
        timer.Start();
        while (!IsTaskCompleted(GetTaskStatus()))
        {
            if (timer.Elapsed > timeout)
            {
                throw new TimeoutException(
                    $"{nameof(DecompressionTaskTracker)}: {nameof(WaitForCancelledTaskStatus)} failed due to timeout: {timeout.TotalSeconds} sec.");
            }

            Thread.Sleep(CancellationStatusPollInterval);
        }
    }

    private bool IsTaskCompleted(string taskStatus)
    {
        // The comparison is ordinal and exact: 'Completed' or 'completed ' does not count.
        return TaskCompletedStatuses.Any(status => taskStatus.Equals(status, StringComparison.Ordinal));
    }
}
