/*
 * Convenience methods over ITaskManager. The two StartTask overloads narrow the generic arguments
 * step by step down to the manager's own StartTask<TBlueprint>. WaitForCompletionAsync polls a
 * task until its state has finished.
 */
using System;
using System.Threading.Tasks;

namespace Daldario.Viis.Tasks.Interfaces.Extensions
{
	public static class TaskManagerExtensions
	{
		public static TaskInfo StartTask<TBlueprint, TParameter, TResult>(
			this ITaskManager taskManager,
			TaskAccessPolicy accessPolicy,
			TParameter parameter,
			string parentTaskId = null,
			TimeSpan? lifetime = default)
			where TBlueprint : StagedTaskBlueprintBase<TParameter, TResult>
		{
			// Staged blueprints use StagedTaskRollbackInfo, so the caller supplies only the
			// parameter and result types.
			return taskManager.StartTask<TBlueprint, TParameter, TResult, StagedTaskRollbackInfo>(
				accessPolicy,
				parameter,
				parentTaskId,
				lifetime);
		}

		public static TaskInfo StartTask<TBlueprint, TParameter, TResult, TRollbackInfo>(
			this ITaskManager taskManager,
			TaskAccessPolicy accessPolicy,
			TParameter parameter,
			string parentTaskId = null,
			TimeSpan? lifetime = default)
			where TBlueprint : TaskBlueprintBase<TParameter, TResult, TRollbackInfo>
		{
			return taskManager.StartTask<TBlueprint>(
				accessPolicy,
				parameter,
				parentTaskId,
				lifetime);
		}

		public static async Task WaitForCompletionAsync(
			this ITaskManager taskManager,
			string taskId,
			Action<TaskInfo> pollAction = null)
		{
			// Polls every 100 ms with no timeout. It returns only once GetTask reports a state
			// that HasFinished accepts, and pollAction sees every snapshot, including the final
			// one.
			while (true)
			{
				TaskInfo taskInfo = taskManager.GetTask(taskId);
				pollAction?.Invoke(taskInfo);

				if (taskInfo.State.HasFinished())
				{
					break;
				}

				await Task.Delay(100);
			}
		}
	}
}
