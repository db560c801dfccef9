namespace Daldario.Viis.Tasks.Interfaces
{
    /// <summary>
    /// Provides task blueprints registrations.
    /// </summary>
    public interface ITaskBlueprintProvider
    {
        /// <summary>
        /// Gets task blueprints registrations.
        /// </summary>
        /// <returns>Task blueprints registrations.</returns>
        TaskBlueprintRegistration[] GetBlueprints();
    }
}
