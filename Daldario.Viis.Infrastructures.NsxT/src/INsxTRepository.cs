/*
 * Keeps NSX connection settings per infrastructure ID, with operations to look them up, check for
 * them, save them and delete them.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Nsx;

namespace Daldario.Viis.Infrastructures.NsxT;

public interface INsxTRepository
{
    bool TryGetConnectionInfo(InfrastructureId infrastructureId, out NsxConnectionSettings nsxTConnectionInfo);

    bool IsConnectionInfoPresent(InfrastructureId infrastructureId);

    void SaveConnectionInfo(InfrastructureId infrastructureId, NsxConnectionSettings nsxConnectionSettings);

    void DeleteConnectionInfo(InfrastructureId infrastructureId);
}
