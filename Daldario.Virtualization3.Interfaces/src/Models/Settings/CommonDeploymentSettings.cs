/*
 * Non-OpenStack deployment settings: a storage ID and per-network settings.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class CommonDeploymentSettings : DeploymentSettingsBase
{
    public string StorageId { get; set; }

    public CommonNetworkSettings[] NetworkSettings { get; set; }
}
