using Daldario.Viis.Infrastructures.Model.Threat;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// Marks and clears threats found on a machine, named by its BIOS UUID.
/// </summary>
public interface ISecurityService
{
    void RegisterThreat(string machineUuid, Threat threat);

    void UnregisterThreat(string machineUuid, ThreatType threatType);
}
