/*
 * A task blueprint built from registered stages. A derived class registers its stage blueprint
 * types with RegisterStage. Its InvokeAsyncCore then receives a StagedTaskExecutionToken that
 * records rollback info for each stage as stages are reported. On rollback, the recorded stage
 * infos are replayed in reverse. Each stage's blueprint is created through the instantiator by
 * matching the rollback stage name to a registration, and its RollbackAsync receives the stored
 * info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Tasks.Interfaces
{
	public abstract class StagedTaskBlueprintBase<TParameter, TResult> :
		TaskBlueprintBase<TParameter, TResult, StagedTaskRollbackInfo>
	{
		/// <summary>
		/// Handed by reference to each execution token and searched by rollback stage name during
		/// rollback. A rollback therefore only finds stages registered on this instance.
		/// </summary>
		private readonly List<TaskStageBlueprintRegistration> _stageBlueprintRegistrations =
			new List<TaskStageBlueprintRegistration>();
		private readonly ITaskStageBlueprintInstantiator _stageBlueprintInstantiator;
		protected readonly IComponentLogger _logger;

		protected abstract Task<TResult> InvokeAsyncCore(StagedTaskExecutionToken<TParameter> executionToken);

		protected StagedTaskBlueprintBase(
			ITaskStageBlueprintInstantiator stageBlueprintInstantiator,
			IComponentLogger logger)
		{
			_stageBlueprintInstantiator = stageBlueprintInstantiator;
			_logger = logger;
		}

		/// <summary>
		/// The default rollback name is the stage name plus "_Rollback"; for example, "CreateDb"
		/// gives "CreateDb_Rollback".
		/// </summary>
		protected void RegisterStage<T>(string stageName)
			where T : ITaskStageBlueprint
		{
			RegisterStage<T>(stageName, $"{stageName}_Rollback");
		}

		/// <summary>
		/// Rejects a second registration with the same type, stage name or rollback stage name.
		/// ReportStage and rollback look registrations up with SingleOrDefault/Single and need
		/// exactly one match.
		/// </summary>
		protected void RegisterStage<T>(string stageName, string rollbackStageName)
			where T : ITaskStageBlueprint
		{
			if (_stageBlueprintRegistrations.Any(x => x.BlueprintType == typeof(T)))
			{
				throw new ArgumentException(
					$"The stage blueprint '{typeof(T).FullName}' has already been registered.");
			}

			if (_stageBlueprintRegistrations.Any(x => x.StageName == stageName))
			{
				throw new ArgumentException($"The specified stage name '{stageName}' is taken.");
			}

			if (_stageBlueprintRegistrations.Any(x => x.RollbackStageName == rollbackStageName))
			{
				throw new ArgumentException(
					$"The specified rollback stage name '{rollbackStageName}' is taken.");
			}

			var registration = new TaskStageBlueprintRegistration(stageName, rollbackStageName, typeof(T));
			_stageBlueprintRegistrations.Add(registration);
		}

		/// <summary>
		/// Sealed, so derived classes implement only the staged overload; it wraps the token
		/// together with this instance's registrations.
		/// </summary>
		protected sealed override async Task<TResult> InvokeAsyncCore(
			TaskExecutionToken<TParameter, StagedTaskRollbackInfo> executionToken)
		{
			return await InvokeAsyncCore(new StagedTaskExecutionToken<TParameter>(
				executionToken,
				_stageBlueprintRegistrations));
		}

		protected sealed override async Task PerformRollbackAsyncCore(
			TaskRollbackToken<StagedTaskRollbackInfo> rollbackToken)
		{
			StagedTaskRollbackInfo rollbackInfo = rollbackToken.RollbackInfo;
			// Null rollback info, for example when no stage was reported, leaves nothing to undo.
			if (rollbackInfo == null) return;

			// Stage infos are kept in first-report order, because a re-reported stage replaces its
			// entry in place. Reversing them undoes the last recorded stage first.
			var stageInfos = rollbackInfo.StageInfos.Reverse().ToList();
			for (int i = 0; i < stageInfos.Count; i++)
			{
				StageRollbackInfo stageInfo = stageInfos[i];
				// Single throws if no registration has this rollback name. This lookup sits
				// outside the try, so IgnoreRollbackExceptions doesn't cover it.
				TaskStageBlueprintRegistration registration = _stageBlueprintRegistrations
					.Single(x => x.RollbackStageName == stageInfo.RollbackStageName);

				ITaskStageBlueprint blueprint = _stageBlueprintInstantiator.Instantiate(registration);

				rollbackToken.ReportStage(stageInfo.RollbackStageName);
				// Progress is reported before each stage. With 4 stages, i = 0..3 gives 0, 25, 50
				// and 75; 100 is not reported here.
				var progressValue = i / (double)stageInfos.Count * 100;
				rollbackToken.Report((int)progressValue);

				try
				{
					// An empty array or a null item skips the stage with a log entry. Any
					// exception from this lookup goes to the catch below.
					var info = stageInfo.RollbackInfo.SingleOrDefault();
					if (info == null)
					{
						_logger.Info("Rollback is not defined for stage");
						continue;
					}
					await blueprint
						.RollbackAsync(
							rollbackToken,
							info);
				}
				catch (Exception ex)
				{
					_logger.Error(
						$"Rollback stage \'{stageInfo.RollbackStageName}\' failed with error: {ex.ToString()}");
					// When IgnoreRollbackExceptions is set, a failed stage is logged and the
					// remaining stages still roll back. Otherwise the first failure ends the
					// rollback.
					if (!_stageBlueprintInstantiator.IgnoreRollbackExceptions)
					{
						throw;
					}
				}
			}
		}
	}
}
