/*
 * Describes one registered infrastructure that has two connections: one used for balancing through
 * IActiveInfrastructure and one used for deploys through IInfrastructure, which can be refreshed
 * on its own.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization3.Interfaces;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// One registered infrastructure: the balancing (inventory) connection and the deploy connection.
/// </summary>
public interface IInfrastructureAdapter
{
    InfrastructureId Id { get; }

    ServiceAddress Address { get; }

    InfrastructureType Type { get; }

    InfrastructureSpecificSettingsBase SpecificSettings { get; }

    IActiveInfrastructure InfrastructureForBalancing { get; }

    IInfrastructure InfrastructureForDeploy { get; }

    void Connect();

    void Disconnect();

    void RefreshConnectionForDeploy();
}
