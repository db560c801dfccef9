namespace Daldario.Viis.Tasks.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// Task stage processing functionality.
    /// </summary>
    public interface ITaskStageBlueprint
    {
        /// <summary>
        /// Performs a task stage processing rollback.
        /// </summary>
        /// <param name="taskToken">The task token.</param>
        /// <param name="parameter">The rollback parameter.</param>
        Task RollbackAsync(ITaskToken taskToken, object parameter);
    }
}
