namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// Represents an entity that has an assigned name.
    /// </summary>
    public interface INamedEntity
    {
        /// <summary>
        /// Represents a name of the entity.
        /// </summary>
        string Name { get; }
    }
}
