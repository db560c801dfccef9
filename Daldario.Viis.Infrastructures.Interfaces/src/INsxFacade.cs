using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.Viis.Infrastructures.Model.Threat;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// The calls to one kind of NSX manager.
/// </summary>
public interface INsxFacade
{
    NsxConnectionSettings NsxConnectionSettings { get; }

    Task Connect();

    void Disconnect();

    /// <summary>
    /// False when the manager does not answer.
    /// </summary>
    Task<bool> CheckConnection();

    void RegisterThreat(string machineUuid, Threat threat);

    void UnregisterThreat(string machineUuid, ThreatType threatType);
}
