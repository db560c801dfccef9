/*
 * Adapts the untyped ITaskBlueprint calls to typed ones. InvokeAsync and PerformRollbackAsync wrap
 * the untyped tokens in typed wrappers and pass them to the abstract Core methods a derived
 * blueprint implements. The result comes back as object.
 */
using System.Threading.Tasks;

namespace Daldario.Viis.Tasks.Interfaces
{
	public abstract class TaskBlueprintBase<TParameter, TResult, TRollbackInfo> : ITaskBlueprint
	{
		protected abstract Task<TResult> InvokeAsyncCore(
			TaskExecutionToken<TParameter, TRollbackInfo> executionToken);

		protected abstract Task PerformRollbackAsyncCore(TaskRollbackToken<TRollbackInfo> rollbackToken);

		public async Task<object> InvokeAsync(ITaskExecutionToken executionToken)
		{
			return await InvokeAsyncCore(new TaskExecutionToken<TParameter, TRollbackInfo>(executionToken));
		}

		public async Task PerformRollbackAsync(ITaskRollbackToken rollbackToken)
		{
			await PerformRollbackAsyncCore(new TaskRollbackToken<TRollbackInfo>(rollbackToken));
		}
	}
}
