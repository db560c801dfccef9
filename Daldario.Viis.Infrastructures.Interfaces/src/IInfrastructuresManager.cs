using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Interfaces;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// The register of infrastructures: each one is kept as an adapter with a balancing and a deploy
/// connection.
/// </summary>
public interface IInfrastructuresManager
{
    /// <summary>
    /// Loads and connects the stored infrastructures.
    /// </summary>
    void Initialize();

    void Stop();

    /// <summary>
    /// Connects a temporary adapter that is not registered and returns it in the state it reached.
    /// </summary>
    IInfrastructureAdapter TestConnection(CreateInfrastructureInfo createInfrastructureInfo);

    /// <summary>
    /// A deploy connection of its own for the registered infrastructure.
    /// </summary>
    IInfrastructure CloneInfrastructureForDeploy(InfrastructureId id, IComponentLogger logger);

    void AddInfrastructure(CreateInfrastructureInfo createInfrastructureInfo);

    void UpdateInfrastructure(InfrastructureId id, CreateInfrastructureInfo updateInfrastructureInfo);

    void RemoveInfrastructure(InfrastructureId id);

    IInfrastructureAdapter[] GetInfrastructures();

    IInfrastructureAdapter GetInfrastructure(InfrastructureId id);

    void CheckInfrastructureExistence(InfrastructureId id);

    ISecurityService GetSecurityService(InfrastructureId id);
}
