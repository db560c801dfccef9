/*
 * Carries one flag that tells the deployment whether its rollback is disabled.
 */
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

public class RollbackSettings : SimplexSettings
{
    public bool IsRollbackDisabled { get; }

    public RollbackSettings(bool isRollbackDisabled)
    {
        IsRollbackDisabled = isRollbackDisabled;
    }
}
