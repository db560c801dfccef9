using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// The NSX connections of the infrastructures, one at most per infrastructure.
/// </summary>
public interface INsxManager
{
    /// <summary>
    /// Restores the stored connections of these infrastructures.
    /// </summary>
    void Initialize(IInfrastructureAdapter[] infrastructures);

    void CheckIsNsxSupportedForInfrastructure(IInfrastructureAdapter infrastructure, NsxConnectionSettings nsxConnectionSettings);

    void RegisterNsxForInfrastructure(IInfrastructureAdapter infrastructure, NsxConnectionSettings nsxConnectionSettings);

    void RemoveNsxConnection(InfrastructureId infrastructureId);

    INsxConnection GetNsxConnectionForInfrastructure(InfrastructureId infrastructureId);

    bool TryGetNsxConnectionForInfrastructure(InfrastructureId infrastructureId, out INsxConnection nsxConnection);

    ISecurityService GetSecurityServiceForInfrastructure(InfrastructureId infrastructureId);

    void Stop();
}
