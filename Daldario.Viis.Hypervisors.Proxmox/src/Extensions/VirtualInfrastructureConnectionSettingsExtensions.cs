/*
 * Turns generic infrastructure connection settings into ProxmoxConnectionSettings, carrying over
 * only the address and credential settings. Settings for any other hypervisor type are refused
 * with InvalidOperationException before anything is built.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Proxmox.Settings;
using System;

namespace Daldario.Viis.Hypervisors.Proxmox.Extensions;

/// <summary>
///     Extensions for <see cref="VirtualInfrastructureConnectionSettings" /> type.
/// </summary>
public static class VirtualInfrastructureConnectionSettingsExtensions
{
    /// <summary>
    ///     Converting the connection settings from the Virtual Infrastructure for deployment to Proxmox-specific settings.
    /// </summary>
    public static ProxmoxConnectionSettings ConvertToProxmoxSpecific(this VirtualInfrastructureConnectionSettings virtualInfrastructureConnectionSettings)
    {
        // The type check comes first, so settings for another hypervisor never reach the
        // Proxmox-specific constructor.
        if (virtualInfrastructureConnectionSettings.Type != HypervisorType.Proxmox)
        {
            throw new InvalidOperationException(
                $"Connection settings conversion is not possible for hypervisor type other than {HypervisorType.Proxmox.ToString()}"
            );
        }

        return new ProxmoxConnectionSettings(
            virtualInfrastructureConnectionSettings.Address,
            virtualInfrastructureConnectionSettings.CredentialSettings
        );
    }
}
