namespace Daldario.Viis.Tasks.Interfaces
{
    /// <summary>
    /// Initializes and creates <see cref="ITaskStageBlueprint"/> objects from <see cref="TaskStageBlueprintRegistration"/> information.
    /// </summary>
    public interface ITaskStageBlueprintInstantiator
    {
        /// <summary>
        /// Gets a value indicating whether to ignore rollback exceptions for a stage.
        /// </summary>
        public bool IgnoreRollbackExceptions { get; }

        /// <summary>
        /// Initializes an <see cref="ITaskStageBlueprint"/> object from a <see cref="TaskStageBlueprintRegistration"/> object and returns it.
        /// </summary>
        /// <param name="stageBlueprintRegistration">The task stage blueprint registration information.</param>
        /// <returns>The initialized stage task blueprint.</returns>
        ITaskStageBlueprint Instantiate(TaskStageBlueprintRegistration stageBlueprintRegistration);
    }
}
