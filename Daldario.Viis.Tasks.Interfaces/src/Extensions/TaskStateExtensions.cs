/*
 * Sorts TaskState values into groups used to reason about a task's lifecycle: executing, queued or
 * running, finished, not yet started, stopping and failed. Each switch names the same nine states
 * and throws ArgumentOutOfRangeException for any other value, so a new state makes these methods
 * throw for it until it is placed in each switch. FinishedStates is derived once from HasFinished
 * rather than listed by hand.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daldario.Viis.Tasks.Interfaces.Extensions
{
	public static class TaskStateExtensions
	{
		/// <summary>
		/// True from Starting through both stopping states. Queued is not executing, which is the
		/// only difference from IsQueuedOrRunning.
		/// </summary>
		public static bool IsExecuting(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.StoppingToFailed:
				case TaskState.StoppingToCancelled:
					return true;

				case TaskState.Created:
				case TaskState.Queued:
				case TaskState.Completed:
				case TaskState.Failed:
				case TaskState.Cancelled:
					return false;

				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}

		public static bool IsQueuedOrRunning(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.Queued:
				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.StoppingToFailed:
				case TaskState.StoppingToCancelled:
					return true;

				case TaskState.Created:
				case TaskState.Completed:
				case TaskState.Failed:
				case TaskState.Cancelled:
					return false;

				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}

		/// <summary>
		/// Enumerates every defined TaskState and keeps those HasFinished accepts. If a defined
		/// value were missing from HasFinished's switch, the exception would surface from the
		/// static initializer when the class is first used.
		/// </summary>
		private static ReadOnlyCollection<TaskState> GetFinishedStates()
		{
			return new ReadOnlyCollection<TaskState>(Enum.GetValues(typeof(TaskState))
				.Cast<TaskState>()
				.Where(HasFinished)
				.ToArray());
		}

		/// <summary>
		/// Computed once on first use of the class; with the current switch it holds Completed,
		/// Failed and Cancelled.
		/// </summary>
		public static ReadOnlyCollection<TaskState> FinishedStates { get; } = GetFinishedStates();

		public static bool HasFinished(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.Created:
				case TaskState.Queued:
				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.StoppingToFailed:
				case TaskState.StoppingToCancelled:
					return false;

				case TaskState.Completed:
				case TaskState.Failed:
				case TaskState.Cancelled:
					return true;

				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}

		/// <summary>
		/// Only Created and Queued count; a task that started and then stopped counts as started.
		/// </summary>
		public static bool HasNotStartedYet(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.Created:
				case TaskState.Queued:
					return true;

				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.StoppingToFailed:
				case TaskState.StoppingToCancelled:
				case TaskState.Completed:
				case TaskState.Failed:
				case TaskState.Cancelled:
					return false;

				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}

		public static bool IsStopping(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.StoppingToFailed:
				case TaskState.StoppingToCancelled:
					return true;
				
				case TaskState.Created:
				case TaskState.Queued:
				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.Completed:
				case TaskState.Failed:
				case TaskState.Cancelled:
					return false;
				
				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}

		/// <summary>
		/// StoppingToFailed counts as failed, so this is already true while the task is still
		/// stopping, not only at the final Failed state.
		/// </summary>
		public static bool IsFailed(this TaskState taskState)
		{
			switch (taskState)
			{
				case TaskState.StoppingToFailed:
				case TaskState.Failed:
					return true;

				case TaskState.Created:
				case TaskState.Queued:
				case TaskState.Starting:
				case TaskState.Running:
				case TaskState.Completed:
				case TaskState.StoppingToCancelled:
				case TaskState.Cancelled:
					return false;

				default:
					throw new ArgumentOutOfRangeException(nameof(taskState), taskState, null);
			}
		}
	}
}
