/*
 * Forwards every member to the untyped inner token and adds typed views. Parameter casts the inner
 * parameter to TParameter, and the public SetRollbackInfo accepts only TRollbackInfo.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Daldario.Viis.Tasks.Interfaces
{
	/// <summary>
	/// Wraps ITaskExecutionToken to set rollback info with strong type.
	/// </summary>
	public class TaskExecutionToken<TParameter, TRollbackInfo> : ITaskExecutionToken
	{
		private readonly ITaskExecutionToken _innerToken;

		public TaskInfo TaskInfo => _innerToken.TaskInfo;
		object ITaskExecutionToken.Parameter => _innerToken.Parameter;
		/// <summary>
		/// The cast runs on every read; a stored parameter of another type throws
		/// InvalidCastException.
		/// </summary>
		public TParameter Parameter => (TParameter) _innerToken.Parameter;
		public CancellationToken CancellationToken => _innerToken.CancellationToken;

		public TaskExecutionToken(ITaskExecutionToken innerToken)
		{
			_innerToken = innerToken;
		}

		public void Report(int value)
		{
			_innerToken.Report(value);
		}

		public void ReportStage(string stage)
		{
			_innerToken.ReportStage(stage);
		}

		/// <summary>
		/// This explicit version still accepts any object, whereas StagedTaskExecutionToken refuses
		/// it.
		/// </summary>
		void ITaskExecutionToken.SetRollbackInfo(object rollbackInfo)
		{
			_innerToken.SetRollbackInfo(rollbackInfo);
		}

		public void SetRollbackInfo(TRollbackInfo rollbackInfo)
		{
			_innerToken.SetRollbackInfo(rollbackInfo);
		}

		public void UpdateTaskData(Action<List<KeyValuePair<string, string>>> updateAction)
		{
			_innerToken.UpdateTaskData(updateAction);
		}
	}
}
