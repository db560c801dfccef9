/*
 * Immutable settings entry that carries the disk provisioning policy, fixed at construction and
 * exposed read-only.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Settings
{
    using SettingsManagement;

    public class DiskProvisioningSettings : SimplexSettings
    {
        public DiskProvisioningSettings(DiskProvisioningPolicy diskProvisioningPolicy)
        {
            ProvisioningPolicy = diskProvisioningPolicy;
        }

        public DiskProvisioningPolicy ProvisioningPolicy { get; }
    }
}
