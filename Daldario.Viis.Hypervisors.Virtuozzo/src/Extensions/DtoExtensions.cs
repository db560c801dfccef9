/*
 * Turns an API response's task info into an IJob. When no task came back, the job is a
 * CompletedJob; otherwise VmsTaskJob.Create builds it.
 */
using System.Runtime.CompilerServices;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Extensions
{
    public static class DtoExtensions
    {
        public static IJob AsJob(this ResponseDto response, VmsApiClient vmsClient, [CallerMemberName] string name = null!)
        {
            // Legacy API has a different name for the same parameter.
            var taskInfo = response.Task ?? response.TaskInfo;
            // Passing name explicitly keeps the outer caller's member name, rather than letting
            // the inner CallerMemberName fill in "AsJob".
            return taskInfo.AsJob(vmsClient, name);
        }

        public static IJob AsJob(this TaskInfoDto taskInfo, VmsApiClient vmsClient, [CallerMemberName] string name = null!)
        {
            return taskInfo == null
                ? new CompletedJob()
                : VmsTaskJob.Create(vmsClient, taskInfo, name);
        }
    }
}
