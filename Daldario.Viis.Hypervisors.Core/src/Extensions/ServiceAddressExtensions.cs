/*
 * Turns a service address whose port may be absent into an explicit address, using fallbackPort
 * when no port is set.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public static class ServiceAddressExtensions
    {
        public static ExplicitServiceAddress EnsureIsExplicit(
            this ServiceAddress serviceAddress,
            ServicePort fallbackPort)
            => new ExplicitServiceAddress(serviceAddress.Host, serviceAddress.Port.ValueOr(fallbackPort));
    }
}
