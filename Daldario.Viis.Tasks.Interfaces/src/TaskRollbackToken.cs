/*
 * Forwards progress and stage reports to the untyped inner rollback token, and exposes its
 * rollback info cast to TRollbackInfo.
 */
namespace Daldario.Viis.Tasks.Interfaces
{
	/// <summary>
	/// Wraps ITaskRollbackToken to get rollback info with strong type.
	/// </summary>
	public class TaskRollbackToken<TRollbackInfo> : ITaskRollbackToken
	{
		private readonly ITaskRollbackToken _innerToken;

		public TaskInfo TaskInfo => _innerToken.TaskInfo;
		object ITaskRollbackToken.RollbackInfo => _innerToken.RollbackInfo;
		/// <summary>
		/// Cast on every read. A null stored value comes back as null for reference types, which
		/// StagedTaskBlueprintBase checks for.
		/// </summary>
		public TRollbackInfo RollbackInfo => (TRollbackInfo)_innerToken.RollbackInfo;

		public TaskRollbackToken(ITaskRollbackToken innerToken)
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
	}
}
