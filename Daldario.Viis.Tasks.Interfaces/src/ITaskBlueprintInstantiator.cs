namespace Daldario.Viis.Tasks.Interfaces
{
    /// <summary>
    /// Initializes and creates <see cref="ITaskBlueprint"/> objects from <see cref="TaskBlueprintRegistration"/> information.
    /// </summary>
    public interface ITaskBlueprintInstantiator
    {
        /// <summary>
        /// Initializes an <see cref="ITaskBlueprint"/> object from a <see cref="TaskBlueprintRegistration"/> object and returns it.
        /// </summary>
        /// <param name="blueprintRegistration">The task blueprint registration information.</param>
        /// <returns>The initialized task blueprint.</returns>
        ITaskBlueprint Instantiate(TaskBlueprintRegistration blueprintRegistration);
    }
}
