using System;
using Daldario.Viis.Hypervisors.Core;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack.Extensions
{
    public static class OpenStackPlatformTypeConverter
    {
        /// <summary>
        /// Maps only the three OpenStack hypervisor types; any other type throws
        /// NotSupportedException.
        /// </summary>
        public static OpenStackPlatformType GetOpenStackPlatformType(HypervisorType hypervisorType)
        {
            switch (hypervisorType)
            {
                case HypervisorType.OpenStackYoga:
                    return OpenStackPlatformType.Yoga;
                case HypervisorType.OpenStackXena:
                    return OpenStackPlatformType.Xena;
                case HypervisorType.OpenStackZorya:
                    return OpenStackPlatformType.Zorya;
                default:
                    throw new NotSupportedException($"Cannot convert hypervisor type {hypervisorType} to OpenStack platform type");
            }
        }

        /// <summary>
        /// Inverse of the mapping above; an unknown platform value throws rather than using a
        /// default.
        /// </summary>
        public static HypervisorType GetHypervisorType(OpenStackPlatformType openStackPlatformType)
        {
            switch (openStackPlatformType)
            {
                case OpenStackPlatformType.Yoga:
                    return HypervisorType.OpenStackYoga;
                case OpenStackPlatformType.Xena:
                    return HypervisorType.OpenStackXena;
                case OpenStackPlatformType.Zorya:
                    return HypervisorType.OpenStackZorya;
                default:
                    throw new NotSupportedException($"Cannot convert OpenStack platform type {openStackPlatformType} to hypervisor type");
            }
        }
    }
}
