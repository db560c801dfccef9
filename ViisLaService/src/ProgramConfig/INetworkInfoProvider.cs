/*
 * Abstracts FQDN checks, DNS host lookup and network interface enumeration behind one interface.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace ViisLaService.ProgramConfig;

public interface INetworkInfoProvider
{
    bool IsFqdn(string host);

    IPHostEntry DnsGetHostEntry(string hostNameOrAddress);

    NetworkInterface[] GetAllNetworkInterfaces();
}
