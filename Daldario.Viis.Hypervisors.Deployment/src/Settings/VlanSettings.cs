using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// The VLAN a network adapter of the security virtual machine is tagged with.
/// </summary>
public class VlanSettings : SimplexSettings
{
    public VlanSettings(int vlanId)
    {
        VlanId = vlanId;
    }

    public int VlanId { get; }
}
