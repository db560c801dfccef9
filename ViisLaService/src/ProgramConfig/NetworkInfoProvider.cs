/*
 * Thin INetworkInfoProvider that forwards FQDN checks, DNS host lookups and interface enumeration
 * to the static APIs, so address logic depends on an interface instead of static calls.
 */
using System.Net;
using System.Net.NetworkInformation;
using Common;

namespace ViisLaService.ProgramConfig;

public class NetworkInfoProvider : INetworkInfoProvider
{
    public bool IsFqdn(string host) => NetworkAddressChecker.IsFqdn(host);

    public IPHostEntry DnsGetHostEntry(string hostNameOrAddress) => Dns.GetHostEntry(hostNameOrAddress);

    public NetworkInterface[] GetAllNetworkInterfaces() => NetworkInterface.GetAllNetworkInterfaces();
}
