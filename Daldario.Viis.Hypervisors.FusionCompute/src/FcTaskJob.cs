/*
 * Wraps one platform task URN as an IJob by mapping the task's status, progress and reason onto
 * job members. Task info is read through an InvalidatableCachedValue that is given a one-second
 * span, so several member reads in a row need not each call the API. Cancel records that the
 * cancel came from this job before asking the platform, then blocks until the task completes.
 * WaitCompletion checks IsCompleted every half second, with no time limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    /// <summary>
    /// Tracks one platform task as a job; state, progress and error are read from the task, polled
    /// through a short-lived cache.
    /// </summary>
    public sealed class FcTaskJob : IJob
    {
        private readonly FcApiClient _apiClient;
        private readonly TaskUrn _taskUrn;
        private readonly InvalidatableCachedValue<TaskInfoDto> _cachedTaskInfo;
        /// <summary>
        /// Set by Cancel; separates a cancel requested through this job from one made elsewhere.
        /// </summary>
        private bool _cancelled;

        public static IJob Create(FcApiClient apiClient, TaskInfoDto taskInfo, [CallerMemberName] string? name = null)
        {
            // With no name given, CallerMemberName names the job after the calling method. The
            // caller gets the result of FreezeOnCompletion, not this instance itself.
            return new FcTaskJob(apiClient, taskInfo.Urn!, name ?? nameof(FcTaskJob)).FreezeOnCompletion();
        }

        private FcTaskJob(FcApiClient apiClient, TaskUrn taskUrn, string name)
        {
            _apiClient = apiClient;
            _taskUrn = taskUrn;
            Name = name;
            _cachedTaskInfo = new InvalidatableCachedValue<TaskInfoDto>(() => _apiClient.GetTaskAsync(_taskUrn).GetResult(), TimeSpan.FromSeconds(1));
        }

        public string Name { get; }

        /// <summary>
        /// Tasks produce no result object.
        /// </summary>
        public object Result => null!;

        public Exception Exception
        {
            get
            {
                var taskInfo = _cachedTaskInfo.Value;
                // For a failed task, the reason code and description become an FcException; in any
                // other state the value is null.
                return State == JobState.Failed
                    ? new FcException(new ErrorInfoDto { ErrorCode = taskInfo.Reason, ErrorDescription = taskInfo.ReasonDescription })
                    : null!;
            }
        }

        public JobState State
        {
            get
            {
                switch (_cachedTaskInfo.Value.Status)
                {
                    case "waiting": return JobState.Queued;
                    // "cancelling" still counts as Running until the platform reports "cancelled".
                    case "running":
                    case "cancelling": return JobState.Running;
                    case "success": return JobState.Success;
                    case "failed": return JobState.Failed;
                    // A cancelled task counts as Cancelled only if Cancel was called on this job;
                    // otherwise it is reported as Failed.
                    case "cancelled": return _cancelled ? JobState.Cancelled : JobState.Failed;
                    // Any other status, null included, maps to Unknown.
                    default: return JobState.Unknown;
                }
            }
        }

        /// <summary>
        /// Reports 100 once completed, whatever the task last gave.
        /// </summary>
        public int Progress => this.IsCompleted() ? 100 : _cachedTaskInfo.Value.Progress ?? 0;

        public void Cancel()
        {
            _cancelled = true;
            try
            {
                // A task that has already finished rejects the cancel with a known code, and that
                // code is ignored below.
                _apiClient.CancelTaskAsync(_taskUrn).GetResult();
            }
            catch (FcException exception) when (exception.Code == KnownErrorCodes.CannotCancelCompletedTask)
            {
                // Already finished: nothing to cancel.
            }

            // Blocks until the platform finishes the task, whichever final state it reaches.
            WaitCompletion();
        }

        public IJob WaitCompletion()
        {
            while (!this.IsCompleted())
            {
                Thread.Sleep(500);
            }

            return this;
        }
    }
}
