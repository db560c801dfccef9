/*
 * Enum helpers for hypervisor types: the numeric value as an invariant-culture string, and
 * membership in the three OpenStack-based types.
 */
using System;
using System.Globalization;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public static class HypervisorTypeExtensions
    {
        /// <summary>
        /// Example: a member whose underlying value is 3 becomes the string 3.
        /// </summary>
        public static string AsIntegerToString(this HypervisorType hypervisorType) =>
            Convert.ToInt32(hypervisorType)
                .ToString(CultureInfo.InvariantCulture);

        public static bool IsOpenStackPlatform(this HypervisorType hypervisorType) =>
                hypervisorType == HypervisorType.TionixOpenStack ||
                hypervisorType == HypervisorType.OpenStack ||
                hypervisorType == HypervisorType.VkCloudOpenStack;
    }
}
