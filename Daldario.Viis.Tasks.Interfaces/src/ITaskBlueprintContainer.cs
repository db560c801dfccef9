namespace Daldario.Viis.Tasks.Interfaces
{
    using Common;

    /// <summary>
    /// Task blueprint container.
    /// </summary>
    public interface ITaskBlueprintContainer
        : IInitializableService
    {
        /// <summary>
        /// Tries to get a task blueprint by its type.
        /// </summary>
        /// <typeparam name="T">The task blueprint type.</typeparam>
        /// <param name="blueprint">The task blueprint.</param>
        /// <returns><see langword="true"/> if the task blueprint was found; otherwise <see langword="false"/>.</returns>
        bool TryGetBlueprint<T>(out TaskBlueprintRegistration blueprint)
            where T : ITaskBlueprint;

        /// <summary>
        /// Tries to get a task blueprint by its name.
        /// </summary>
        /// <param name="name">The task blueprint name.</param>
        /// <param name="blueprint">The task blueprint.</param>
        /// <returns><see langword="true"/> if the task blueprint was found; otherwise <see langword="false"/>.</returns>
        bool TryGetBlueprint(
            string name,
            out TaskBlueprintRegistration blueprint);
    }
}
