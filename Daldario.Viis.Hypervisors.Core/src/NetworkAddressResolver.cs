/*
 * Turns a host address into one IP address. An IPv4 literal is parsed without a lookup; anything
 * else is resolved, and the first address, or null from FirstOrDefault when none, is what the
 * Maybe is built from.
 */
using System.Linq;
using System.Net;
using Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Viis.Hypervisors.Core;

public class NetworkAddressResolver : INetworkAddressResolver
{
    public Maybe<IPAddress> ResolveToIpAddress(HostAddress hostAddress)
    {
        if (NetworkAddressChecker.IsIPv4(hostAddress.AsString))
        {
            // IPv6 literals skip this branch and go through resolution.
            return IPAddress.Parse(hostAddress.AsString);
        }

        var ipAddress = hostAddress
            .ResolveToIpAddresses()
            .ToReadOnlyCollection()
            .FirstOrDefault();

        return new Maybe<IPAddress>(ipAddress);
    }
}
