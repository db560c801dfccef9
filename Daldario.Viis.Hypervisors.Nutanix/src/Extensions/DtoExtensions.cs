/*
 * Turns a Nutanix V2 task id into a job that tracks that task. A null task is logged and replaced
 * by a CompletedJob instead of throwing. The job name defaults to the calling member's name, such
 * as Run.
 */
using System.Runtime.CompilerServices;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;

namespace Daldario.Viis.Hypervisors.Nutanix.Extensions;

public static class DtoExtensions
{
    public static IJob AsJob(this TaskIdDtoV2 taskInfo, INutanixApiClient apiClient, IComponentLogger parentComponentLogger, [CallerMemberName] string name = null)
    {
        if (taskInfo == null)
        {
            parentComponentLogger.Error("TaskIdDtoV2 taskInfo parameter is null");
            return new CompletedJob();
        }
        
        return NutanixTaskJobV2.Create(apiClient, taskInfo.TaskUuid, parentComponentLogger, name);
    }
}
