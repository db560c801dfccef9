/*
 * Converts between the core hypervisor type and the OpenStack client's platform type, in both
 * directions, for the three OpenStack variants. The two switches mirror each other, so a value
 * added to either enum needs a case in both methods to round-trip, and anything unmapped throws
 * NotSupportedException instead of falling back to a default.
 */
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
        public static OpenStackPlatformType GetOpenStackPlatformType(this HypervisorType hypervisorType)
        {
            switch (hypervisorType)
            {
                case HypervisorType.OpenStack:
                    return OpenStackPlatformType.OpenStack;
                case HypervisorType.TionixOpenStack:
                    return OpenStackPlatformType.Tionix;
                case HypervisorType.VkCloudOpenStack:
                    return OpenStackPlatformType.VkCloudOpenStack;
                // The default catches every non-OpenStack core type as well, so callers must
                // already know the hypervisor is one of the three OpenStack variants before
                // converting.
                default:
                    throw new NotSupportedException($"Cannot convert hypervisor type {hypervisorType} to OpenStack platform type");
            }
        }

        /// <summary>
        /// Inverse of the mapping above; an unknown platform value throws rather than using a
        /// default.
        /// </summary>
        public static HypervisorType GetHypervisorType(this OpenStackPlatformType openStackPlatformType)
        {
            switch (openStackPlatformType)
            {
                case OpenStackPlatformType.OpenStack:
                    return HypervisorType.OpenStack;
                case OpenStackPlatformType.Tionix:
                    return HypervisorType.TionixOpenStack;
                case OpenStackPlatformType.VkCloudOpenStack:
                    return HypervisorType.VkCloudOpenStack;
                default:
                    throw new NotSupportedException($"Cannot convert OpenStack platform type {openStackPlatformType} to hypervisor type");
            }
        }
    }
}
