/*
 * Persistence contract for the creation data of registered infrastructures, keyed by
 * InfrastructureId.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// The stored descriptions of the registered infrastructures.
/// </summary>
public interface IInfrastructuresStorage
{
    bool InfrastructureExists(InfrastructureId id);

    /// <summary>
    /// Returns a read-only collection, so callers cannot add entries to storage through it.
    /// </summary>
    IReadOnlyCollection<CreateInfrastructureInfo> GetInfrastructures();

    CreateInfrastructureInfo GetInfrastructure(InfrastructureId id);

    void SaveInfrastructure(CreateInfrastructureInfo infrastructure);

    void DeleteInfrastructure(InfrastructureId id);
}
