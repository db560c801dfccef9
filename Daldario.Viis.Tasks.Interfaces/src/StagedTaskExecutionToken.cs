/*
 * Wraps the typed execution token of a staged task and builds its rollback info. Each typed
 * ReportStage call first looks up the registration for the stage blueprint type. It then stores
 * the stage's info under its rollback stage name, reports the stage name, and pushes a fresh
 * StagedTaskRollbackInfo holding all stages so far to the inner token. The other members pass
 * straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daldario.Viis.Tasks.Interfaces
{
	/// <summary>
	/// Represents an execution token used for management of a specific staged task execution.
	/// </summary>
	public class StagedTaskExecutionToken<TParameter> : ITaskExecutionToken
	{
		private readonly TaskExecutionToken<TParameter, StagedTaskRollbackInfo> _innerToken;
		private readonly IEnumerable<TaskStageBlueprintRegistration> _stageBlueprintRegistrations;
		/// <summary>
		/// Holds one entry per rollback stage name, in the order first reported. Each token starts
		/// with an empty list.
		/// </summary>
		private readonly List<StageRollbackInfo> _rollbackInfos;

		public TaskInfo TaskInfo => _innerToken.TaskInfo;
		object ITaskExecutionToken.Parameter => _innerToken.Parameter;
		public TParameter Parameter => _innerToken.Parameter;
		public CancellationToken CancellationToken => _innerToken.CancellationToken;

		public StagedTaskExecutionToken(
			TaskExecutionToken<TParameter, StagedTaskRollbackInfo> innerToken,
			IEnumerable<TaskStageBlueprintRegistration> stageBlueprintRegistrations)
		{
			_innerToken = innerToken;
			_stageBlueprintRegistrations = stageBlueprintRegistrations;
			_rollbackInfos = new List<StageRollbackInfo>();
		}

		public void Report(int value)
		{
			_innerToken.Report(value);
		}

		/// <summary>
		/// For example, reporting A, then B, then A again leaves [A', B]: A is replaced in place,
		/// so rollback still undoes B before A.
		/// </summary>
		public void ReportStage<TStageBlueprint, TRollbackInfo>(TRollbackInfo rollbackInfo)
			where TStageBlueprint : TaskStageBlueprintBase<TRollbackInfo>
		{
			var registration = _stageBlueprintRegistrations
				.SingleOrDefault(x => x.BlueprintType == typeof(TStageBlueprint));
			// At most one registration can match, since RegisterStage rejects duplicate types.
			if (registration == null)
			{
				throw new InvalidOperationException(
					$"The stage blueprint '{typeof(TStageBlueprint).FullName}' has not been registered.");
			}

			var stageRollbackInfo = new StageRollbackInfo
			{
				RollbackStageName = registration.RollbackStageName,
				RollbackInfo = new object[] { rollbackInfo }
			};

			var existingStageRollbackInfo = _rollbackInfos
				.SingleOrDefault(x => x.RollbackStageName == stageRollbackInfo.RollbackStageName);

			if (existingStageRollbackInfo == null)
			{
				_rollbackInfos.Add(stageRollbackInfo);
			}
			else
			{
				int stageInfoIndex = _rollbackInfos.IndexOf(existingStageRollbackInfo);
				_rollbackInfos[stageInfoIndex] = stageRollbackInfo;
			}

			_innerToken.ReportStage(registration.StageName);

			// ToArray builds a new array on each call, so a snapshot already given to the inner
			// token doesn't change with later reports.
			var rollbackToken = new StagedTaskRollbackInfo
			{
				StageInfos = _rollbackInfos.ToArray()
			};

			_innerToken.SetRollbackInfo(rollbackToken);
		}

		/// <summary>
		/// Reports only a stage name and records no rollback info, so such a stage is not undone.
		/// </summary>
		public void ReportStage(string stage)
		{
			_innerToken.ReportStage(stage);
		}

		public void UpdateTaskData(Action<List<KeyValuePair<string, string>>> updateAction)
		{
			_innerToken.UpdateTaskData(updateAction);
		}

		/// <summary>
		/// The explicit implementation throws, so callers holding the interface can't replace the
		/// per-stage rollback info built here.
		/// </summary>
		void ITaskExecutionToken.SetRollbackInfo(object rollbackInfo)
		{
			throw new NotSupportedException("Use ReportStage() to set rollback info for a stage.");
		}
	}
}
