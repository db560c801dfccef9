/*
 * Error details for a task as code, title and detail strings. Each factory method picks an
 * ErrorCode and the data used to fill in messages. The private constructor turns these into
 * strings through ErrorResponseHelper.
 */
using System.Collections;
using System.Collections.Generic;
using ErrorResponse;
using Daldario.Viis.Tasks.Interfaces.Exceptions;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class TaskErrorInfo
	{
		public string Code { get; }
		public string Title { get; }
		public string Detail { get; }

		internal TaskErrorInfo(string code, string title, string detail)
		{
			Code = code;
			Title = title;
			Detail = detail;
		}

		/// <summary>
		/// Code becomes the enum name as text. Title and detail come from ErrorResponseHelper using
		/// the same code and data.
		/// </summary>
		private TaskErrorInfo(ErrorResponse.ErrorCode code, IDictionary data)
			: this(
				code.ToString(),
				ErrorResponseHelper.GetTitleMessage(code, data),
				ErrorResponseHelper.GetDetailMessage(code, data))
		{
		}

		public static TaskErrorInfo CreateForTaskFailed(TaskFailedException taskFailedException)
		{
			// Data here includes the entries TaskFailedException copied from its inner exception.
			return new TaskErrorInfo(taskFailedException.Code, taskFailedException.Data);
		}

		public static TaskErrorInfo CreateForChildTasksFailed(IReadOnlyList<TaskInfo> failedChildTasks)
		{
			// Passes the failed count as text under "failedCount"; for example, 3 failed children
			// gives "3".
			return new TaskErrorInfo(
					ErrorResponse.ErrorCode.TASK_ChildTasksFailed,
					new Dictionary<string, string>()
					{
						["failedCount"] = failedChildTasks.Count.ToString()
					});
		}

		public static TaskErrorInfo CreateForInternalError(System.Exception exception)
		{
			return new TaskErrorInfo(ErrorResponse.ErrorCode.TASK_InternalError, exception.Data);
		}

		public static TaskErrorInfo CreateForInterruption()
		{
			// Passes no data for the messages.
			return new TaskErrorInfo(ErrorResponse.ErrorCode.TASK_InterruptedError, null);
		}
		
		public override string ToString() => $"{{{nameof(Code)}='{Code}', {nameof(Title)}='{Title}', {nameof(Detail)}='{Detail}', ";
	}
}
