/*
 * OpenStack deployment settings: flavor, volume type, availability zone, server group and
 * per-network port settings.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings.OpenStack;

public class OpenStackDeploymentSettings : DeploymentSettingsBase
{
    public string FlavorId { get; set; }

    public string VolumeTypeId { get; set; }

    public string AvailabilityZoneName { get; set; }

    public string ServerGroupId { get; set; }

    public OpenStackNetworkSettings[] NetworkSettings { get; set; }
}
