/*
 * An exception for a lookup by task id that found nothing; it keeps the id in TaskId and puts it
 * in the message.
 */
using System;
using ErrorResponse;

namespace Daldario.Viis.Tasks.Interfaces.Exceptions
{
    /// <openapi />
	public sealed class TaskNotFoundException : Exception
	{
		public string TaskId { get; }

		public TaskNotFoundException(
			string taskId,
			Exception innerException = null)
			: base($"The task with id '{taskId}' was not found.", innerException)
		{
			TaskId = taskId;
		}
	}
}
