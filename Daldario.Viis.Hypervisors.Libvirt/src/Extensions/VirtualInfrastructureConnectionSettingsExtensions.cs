/*
 * Converts generic connection settings into libvirt ones by copying the address and credential
 * settings. Settings whose Type is not Libvirt are refused with InvalidOperationException before
 * anything is built.
 */
using System;

using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;

namespace Daldario.Viis.Hypervisors.Libvirt.Extensions
{
    public static class VirtualInfrastructureConnectionSettingsExtensions
    {
        public static LibvirtConnectionSettings ConvertToLibvirtSpecific(
            this VirtualInfrastructureConnectionSettings virtualInfrastructureConnectionSettings)
        {
            if (virtualInfrastructureConnectionSettings.Type != HypervisorType.Libvirt)
            {
                throw new InvalidOperationException(
                    "Connection settings conversion is not possible for hypervisor type other than Libvirt");
            }

            return new LibvirtConnectionSettings(
                virtualInfrastructureConnectionSettings.Address, virtualInfrastructureConnectionSettings.CredentialSettings);
        }
    }
}
