using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;

namespace Daldario.Viis.Hypervisors.Virtuozzo
{
    /// <summary>
    /// A job that follows a task of the management service: it polls the task once a second while
    /// it is RUNNING, passes its progress on and fails unless the task ends SUCCEEDED. Cancelling the
    /// job stops the waiting, not the task.
    /// </summary>
    public static class VmsTaskJob
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        public static IJob Create(VmsApiClient vmsClient, TaskInfoDto taskInfo, string name)
        {
            return TaskJob.StartNew(name, (progressToken, cancellationToken) =>
            {
                var currentTaskInfo = taskInfo;
                while (currentTaskInfo.State == "RUNNING")
                {
                    cancellationToken.PerformCancellationIfRequested();
                    Thread.Sleep(PollInterval);
                    currentTaskInfo = vmsClient.GetTaskInfoAsync(taskInfo.TaskId).GetResult();
                    progressToken.Progress = currentTaskInfo.Progress ?? progressToken.Progress;
                }

                if (currentTaskInfo.State != "SUCCEEDED")
                {
                    throw new JobException(
                        (int)ProblemCodes.UnexpectedHypervisorFailure,
                        $"Task '{taskInfo.TaskId}' ({name}) ended as {currentTaskInfo.State}: {currentTaskInfo.ErrorMessage}");
                }
            });
        }
    }
}
