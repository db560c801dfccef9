namespace Daldario.Viis.Tasks.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// Task processing functionality.
    /// </summary>
    public interface ITaskBlueprint
    {
        /// <summary>
        /// Processes a task.
        /// </summary>
        /// <param name="executionToken">The task execution token.</param>
        /// <returns>A task result.</returns>
        Task<object> InvokeAsync(ITaskExecutionToken executionToken);

        /// <summary>
        /// Performs a task processing rollback.
        /// </summary>
        /// <param name="rollbackToken">The task rollback token.</param>
        Task PerformRollbackAsync(ITaskRollbackToken rollbackToken);
    }
}
