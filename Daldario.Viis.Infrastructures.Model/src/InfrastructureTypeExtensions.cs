/*
 * Groups platform types into families: three OpenStack variants and two Xen-based types. Callers
 * use these to choose type-specific handling, such as Clone's OpenStack branch.
 */
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model
{
    public static class InfrastructureTypeExtensions
    {
        [Pure]
        public static bool IsOpenStackPlatform(this InfrastructureType type)
        {
            return type is InfrastructureType.TionixOpenStack
                or InfrastructureType.OpenStack
                or InfrastructureType.VkCloudOpenStack;
        }

        [Pure]
        public static bool IsXenPlatform(this InfrastructureType type)
        {
            return type is InfrastructureType.Xen
                or InfrastructureType.NumaVServer;
        }
    }
}
