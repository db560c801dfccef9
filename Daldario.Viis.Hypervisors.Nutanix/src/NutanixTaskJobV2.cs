/*
 * Wraps a v2.0 asynchronous task as an IJob by polling its status through the API client. State,
 * progress and exception all read one InvalidatableCachedValue built with a one-second TimeSpan,
 * so reads close together can share a single fetch. The progress_status strings map to JobState,
 * and an aborted task is reported as Cancelled only after Cancel was called on this instance.
 * Cancel and WaitCompletion block the calling thread, polling every 500 ms until the job reports
 * completion.
 */
using System.Runtime.CompilerServices;
using Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Nutanix;

public sealed class NutanixTaskJobV2 : IJob
{
    private readonly IComponentLogger _logger;
    private readonly INutanixApiClient _apiClient;
    private readonly string _taskUuid;
    /// <summary>
    /// Fetches task status synchronously on demand. State, Progress and Exception all read through
    /// it, so they see the same snapshot while it stays cached.
    /// </summary>
    private readonly InvalidatableCachedValue<TaskResultDtoV2> _cachedTaskInfo;

    /// <summary>
    /// Read by GetJobState to tell a requested abort (Cancelled) from one started elsewhere
    /// (Failed).
    /// </summary>
    private bool _cancelled;

    /// <summary>
    /// A null uuid yields a CompletedJob instead of a polling job; otherwise the job is wrapped
    /// with FreezeOnCompletion. The name parameter defaults to the calling member's name.
    /// </summary>
    public static IJob Create(INutanixApiClient apiClient, string taskUuid,
        IComponentLogger parentComponentLogger, [CallerMemberName] string name = null!)
    {
        if (taskUuid == null)
        {
            return new CompletedJob();
        }

        return new NutanixTaskJobV2(apiClient, taskUuid, name, parentComponentLogger).FreezeOnCompletion();
    }

    private NutanixTaskJobV2(INutanixApiClient apiClient, string taskUuid, string name, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _taskUuid = taskUuid;
        Name = name;

        _logger = parentComponentLogger.CreateChildLogger(GetType());

        _cachedTaskInfo = new InvalidatableCachedValue<TaskResultDtoV2>(() => _apiClient.GetTaskV2Async(_taskUuid).GetResult(), TimeSpan.FromSeconds(1));
    }

    public string Name { get; }
    public object Result => null;

    public Exception Exception
    {
        get
        {
            var taskInfo = _cachedTaskInfo.Value;

            // Returns null for every state except Failed, including Cancelled and Unknown.
            // GetJobState logs the error each time it sees a failed task, so reading State and
            // then Exception logs it twice.
            if (GetJobState(taskInfo) != JobState.Failed)
            {
                return null;
            }

            // Error code 31 yields a diagnostics exception recommending a check of SVM
            // availability. Any other failure, including a missing meta_response, falls through to
            // a plain Exception carrying the task message.
            if (taskInfo.MetaResponseDto?.ErrorCode == 31)
            {
                return new DiagnosticsException(ProblemCodes.UpdateScriptError, RecommendationCodes.CheckSvmAvailability);
            }

            return new Exception(taskInfo.Message);
        }
    }

    public JobState State => GetJobState(_cachedTaskInfo.Value);

    /// <summary>
    /// Reports 100 once completed regardless of the task's own percentage. For example, a task that
    /// failed at 40 percent reports 100.
    /// </summary>
    public int Progress => this.IsCompleted() ? 100 : _cachedTaskInfo.Value.PercentageComplete;

    public void Cancel()
    {
        // Set before the cancel request is sent, so status polled during the following wait
        // already maps ABORTED to Cancelled.
        _cancelled = true;

        _apiClient.CancelTaskV2Async(_taskUuid)
            .GetResult();

        // Blocks until the job reports completion, so Cancel returns only after the task has
        // stopped.
        WaitCompletion();
    }

    public IJob WaitCompletion()
    {
        while (this.IsCompleted() == false)
        {
            // No timeout applies; the loop ends only when the job reports completion.
            Thread.Sleep(500);
        }

        return this;
    }

    private JobState GetJobState(TaskResultDtoV2 taskInfo)
    {
        // The status comparison ignores case through upper-casing. A null status falls to the
        // default branch and yields Unknown.
        switch (taskInfo.ProgressStatus?.ToUpperInvariant())
        {
            case "QUEUED":  return JobState.Queued;
            case "RUNNING":
            // A suspended task is reported as Running, not as a separate state.
            case "SUSPENDED": return JobState.Running;

            case "SUCCEEDED": return JobState.Success;

            case "ABORTED":
                // ABORTED counts as Cancelled only when this instance requested cancellation; an
                // abort from elsewhere is logged and reported as Failed.
                if (_cancelled)
                {
                    return JobState.Cancelled;
                }

                LogTaskError(taskInfo);
                return JobState.Failed;

            case "FAILED":
                LogTaskError(taskInfo);
                return JobState.Failed;

            default:
            // NONE and any unrecognised status map to Unknown.
            case "NONE": return JobState.Unknown;
        }
    }

    private void LogTaskError(TaskResultDtoV2 taskInfo)
    {
        // Logs the operation type, progress status, and meta_response error detail and code on
        // separate lines; either meta_response value prints empty when meta_response is null.
        _logger.Error($"Nutanix v2.0 method has failed.\n" +
                      $"operation_type: '{taskInfo.OperationType}'\n" +
                      $"progress_status: '{taskInfo.ProgressStatus}'\n" +
                      $"meta_response:\n" +
                      $"error_detail: '{taskInfo.MetaResponseDto?.ErrorDetail}'\n" +
                      $"error_code: '{taskInfo.MetaResponseDto?.ErrorCode}'");
    }
}
