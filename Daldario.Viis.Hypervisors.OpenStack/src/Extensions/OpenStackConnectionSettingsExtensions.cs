/*
 * Converts generic virtual infrastructure connection settings into OpenStack connection settings,
 * keeping the address, platform type and credentials and adding a protocol and region that the
 * caller supplies.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;

namespace Daldario.Viis.Hypervisors.OpenStack.Extensions
{
    public static class OpenStackConnectionSettingsExtensions
    {
        public static OpenStackConnectionSettings ConvertToOpenStackSpecific(this VirtualInfrastructureConnectionSettings virtualInfrastructureConnectionSettings, string protocol, string regionId)
        {
            // This guard runs first, so settings for any platform that is not OpenStack-based
            // throw before a partial OpenStack object can be built.
            if (!virtualInfrastructureConnectionSettings.Type.IsOpenStackPlatform())
            {
                throw new InvalidOperationException("Connection settings conversion is not possible for hypervisor type other than OpenStack based");
            }

            return new OpenStackConnectionSettings(
                virtualInfrastructureConnectionSettings.Address, 
                protocol,
                regionId,
                virtualInfrastructureConnectionSettings.Type,
                virtualInfrastructureConnectionSettings.CredentialSettings);
        }
    }
}
