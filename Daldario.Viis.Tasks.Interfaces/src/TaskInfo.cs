/*
 * A snapshot of one task as returned by the task manager, for example from GetTask. It holds
 * identity, access policy, state and stage, parent and child tasks, timing, progress, parameter,
 * result, key-value data, error info and rollback info. The properties are get-only, but
 * ChildTasks and Data are the lists passed in, so their contents can still change.
 */
using System;
using System.Collections.Generic;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class TaskInfo
	{
		public TaskInfo(
			string id,
			string description,
			string type,
			TaskAccessPolicy accessPolicy,
			TaskState state,
			string stage,
			string parentTaskId,
			List<TaskInfo> childTasks,
			DateTimeOffset creationTime,
			DateTimeOffset progressChangeTime,
			DateTimeOffset stateChangeTime,
			DateTimeOffset? startTime,
			int progress,
			object parameter,
			object result,
			List<KeyValuePair<string, string>> data,
			TaskErrorInfo errorInfo,
			object rollbackInfo)
		{
			Id = id;
			Description = description;
			Type = type;
			AccessPolicy = accessPolicy;
			State = state;
			Stage = stage;
			ParentTaskId = parentTaskId;
			// Stores the caller's list itself, not a copy.
			ChildTasks = childTasks;
			CreationTime = creationTime;
			ProgressChangeTime = progressChangeTime;
			StateChangeTime = stateChangeTime;
			StartTime = startTime;
			Progress = progress;
			Result = result;
			Parameter = parameter;
			ErrorInfo = errorInfo;
			RollbackInfo = rollbackInfo;
			// Like ChildTasks, this keeps the passed list reference.
			Data = data;
		}

		public string Id { get; }
		public string Description { get; }
		public string Type { get; }
		public TaskAccessPolicy AccessPolicy { get; }
		public TaskState State { get; }
		public string Stage { get; }
		public string ParentTaskId { get; }
		public List<TaskInfo> ChildTasks { get; }
		public DateTimeOffset CreationTime { get; }
		public DateTimeOffset ProgressChangeTime { get; }
		public DateTimeOffset StateChangeTime { get; }
		public DateTimeOffset? StartTime { get; }
		public int Progress { get; }
		/// <summary>
		/// Typed as object; nothing here checks it against the blueprint's parameter or result
		/// type.
		/// </summary>
		public object Parameter { get; }
		public object Result { get; }
		public List<KeyValuePair<string, string>> Data { get; }
		public TaskErrorInfo ErrorInfo { get; }
		public object RollbackInfo { get; }
	}
}
