/*
 * Resolves a host address to an IP address returned as a Maybe, so a result can carry no address.
 */
using System.Net;

using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Core.Interfaces
{
    public interface INetworkAddressResolver
    {
        Maybe<IPAddress> ResolveToIpAddress(HostAddress hostAddress);
    }
}
