/*
 * Wraps DNS lookups for host addresses. An FqdnAddress can only be obtained from TryLookupFor,
 * which keeps the host name DNS reports and returns an empty Maybe on failure.
 * HostAddressExtensions resolves a host to its IP addresses, adding the host string itself when it
 * is an IP literal, and compares them with the local machine's addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.Model
{
    public class FqdnAddress
    {
        public static Maybe<FqdnAddress> TryLookupFor(HostAddress address, IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(typeof(FqdnAddress));

            try
            {
                // GetHostEntry also accepts an IP literal; in that case the host name comes from a
                // reverse lookup.
                return new FqdnAddress(Dns.GetHostEntry(address.AsString).HostName);
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the caller sees just an empty Maybe.
                logger.Warn(e.Message);
                return new Maybe<FqdnAddress>();
            }
        }

        public string AsString { get; }

        public override string ToString()
        {
            return AsString;
        }

        private FqdnAddress(string address)
        {
            AsString = address;
        }
    }
    
    public static class HostAddressExtensions
    {
        // https://stackoverflow.com/questions/1069296/get-all-ip-addresses-associated-with-a-dns-name-in-net-using-c      
        public static bool IsLocalHostAddress(this HostAddress address)
        {
            // Exceptions from resolving the local machine's own name are not caught here and reach
            // the caller.
            var localHostName = Dns.GetHostName();

            var addressIps = address.ResolveToIpAddresses().ToReadOnlyCollection();
            
            // Received address points to loopback interface of the local computer
            if (addressIps.Any(System.Net.IPAddress.IsLoopback))
            {
                return true;
            }

            // Received address belongs to the local computer
            return Dns.GetHostAddresses(localHostName).Intersect(addressIps).Any();
        }

        public static IEnumerable<IPAddress> ResolveToIpAddresses(this HostAddress hostAddress)
        {
            var ipAddressesFromDns = GetIpAddressesFromDnsFor(hostAddress);
            // Adding the literal here keeps it in the result even when the DNS lookup failed and
            // returned nothing; Distinct drops the duplicate when DNS also returned it.
            if (!IPAddress.TryParse(hostAddress.AsString, out var address))
            {
                return ipAddressesFromDns;
            }

            return ipAddressesFromDns.Append(address).Distinct();
        }

        private static IEnumerable<IPAddress> GetIpAddressesFromDnsFor(HostAddress hostAddress)
        {
            try
            {
                var ipAddresses = Dns.GetHostEntry(hostAddress.AsString).AddressList.ToList();
                if (!IPAddress.TryParse(hostAddress.AsString, out var address))
                {
                    return ipAddresses;
                }

                return ipAddresses.Append(address).Distinct();
            }
            catch (Exception)
            {
                // Any lookup failure becomes an empty sequence rather than an exception.
                return Enumerable.Empty<IPAddress>();
            }
        }
    }
}
