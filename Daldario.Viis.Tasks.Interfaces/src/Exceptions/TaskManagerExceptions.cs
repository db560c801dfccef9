/*
 * Defines two exceptions for the task manager: one raised when no more tasks can be queued, and
 * one that carries an ErrorCode describing why a task failed.
 */
using System;
using ErrorResponse;

namespace Daldario.Viis.Tasks.Interfaces.Exceptions
{
	public sealed class QueuedTasksNumberLimitReachedException : Exception
	{
		public QueuedTasksNumberLimitReachedException() : base(
			"Unable to start a new task, the queued tasks number limit has been reached")
		{
		}
	}
	
	public sealed class TaskFailedException : Exception
	{
		public ErrorCode Code { get; }

		public TaskFailedException(ErrorCode code) : base(string.Empty)
		{
			Code = code;
		}
		
		public TaskFailedException(ErrorCode code, Exception innerException) : base(string.Empty, innerException)
		{
			Code = code;
			// The inner exception's Data entries are copied onto this one, so
			// TaskErrorInfo.CreateForTaskFailed, which reads Data, sees them too.
			foreach (object key in innerException.Data.Keys)
			{
				Data[key] = innerException.Data[key];
			}
		}
	}
}
