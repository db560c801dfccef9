/*
 * Links a stage blueprint type to its stage name and rollback stage name; StagedTaskBlueprintBase
 * keeps all three unique across its registrations.
 */
using System;

namespace Daldario.Viis.Tasks.Interfaces
{
	public class TaskStageBlueprintRegistration
	{
		public string StageName { get; }
		public string RollbackStageName { get; }
		public Type BlueprintType { get; }

		public TaskStageBlueprintRegistration(
			string stageName,
			string rollbackStageName,
			Type blueprintType)
		{
			StageName = stageName;
			RollbackStageName = rollbackStageName;
			BlueprintType = blueprintType;
		}
	}
}
