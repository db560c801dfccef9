namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// Represents an entity that can be distinguished within a context of a component which is interacting with them.
    /// </summary>
    public interface IIdentifiedEntity
    {
        /// <summary>
        /// Represents an unique identifier of this entity.
        /// </summary>
        string Id { get; }
    }
}
