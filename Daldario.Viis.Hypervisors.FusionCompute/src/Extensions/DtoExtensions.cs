/*
 * Turns FusionCompute task references into jobs by following the chain from an async operation
 * result to its task URN to the fetched task record, and returns a completed job when any link in
 * that chain is null.
 */
using System.Runtime.CompilerServices;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

namespace Daldario.Viis.Hypervisors.FusionCompute.Extensions;

public static class DtoExtensions
{
    /// <summary>
    /// Each overload passes the name on explicitly, so the job keeps the original caller's member
    /// name instead of "AsJob".
    /// </summary>
    public static IJob AsJob(this TaskUrn? taskUrn, FcApiClient apiClient, [CallerMemberName] string? name = null)
    {
        if (taskUrn is null)
            return new CompletedJob();

        // Blocks on fetching the task record, then wraps the record through the TaskInfoDto
        // overload.
        return apiClient.GetTaskAsync(taskUrn).GetResult().AsJob(apiClient, name);
    }

    public static IJob AsJob(this AsyncOperationResultDto? asyncOperationResult, FcApiClient apiClient, [CallerMemberName] string? name = null)
    {
        if (asyncOperationResult is null)
            return new CompletedJob();

        return asyncOperationResult.TaskUrn.AsJob(apiClient, name);
    }

    public static IJob AsJob(this TaskInfoDto? taskInfo, FcApiClient apiClient, [CallerMemberName] string? name = null)
    {
        if (taskInfo is null)
            return new CompletedJob();

        return FcTaskJob.Create(apiClient, taskInfo, name);
    }
}
