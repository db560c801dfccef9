/*
 * Base for a stage blueprint whose rollback takes a typed parameter: RollbackAsync casts the
 * stored object to T and passes it with the task token to RollbackAsyncCore.
 */
using System.Threading.Tasks;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Tasks.Interfaces
{
	public abstract class TaskStageBlueprintBase<T> : ITaskStageBlueprint
	{
		protected readonly IComponentLogger _logger;

		protected abstract Task RollbackAsyncCore(ITaskToken taskToken, T parameter);

		protected TaskStageBlueprintBase(IComponentLogger logger)
		{
			_logger = logger;
		}

		public async Task RollbackAsync(ITaskToken taskToken, object parameter)
		{
			await RollbackAsyncCore(taskToken, (T) parameter);
		}
	}
}
