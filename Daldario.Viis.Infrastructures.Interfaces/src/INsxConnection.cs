using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;

namespace Daldario.Viis.Infrastructures.Interfaces;

/// <summary>
/// A kept connection to an NSX manager; ConnectionWarning tells of its last problem.
/// </summary>
public interface INsxConnection : ISecurityService
{
    NsxConnectionSettings NsxConnectionSettings { get; }

    InfrastructureWarningType? ConnectionWarning { get; }

    void Connect();

    void Disconnect();
}
