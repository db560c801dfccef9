using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;

namespace ViisLaService.ProgramConfig;

public class ViisAddressesConfiguration
{
    private readonly bool _useLocalhost;
    private readonly bool _useAny;
    private readonly INetworkInfoProvider _networkInfoProvider;
    public ViisAddressesConfiguration(IConfiguration config, INetworkInfoProvider networkInfoProvider)
    {
        _networkInfoProvider = networkInfoProvider;
        var serverAddress = config["Server:Address"];
        // new Uri throws when the setting is missing or not an absolute URI, so construction fails
        // instead of producing a half-set object.
        Address = new Uri(serverAddress);
        _useLocalhost = string.Compare(Address.Host, "localhost", StringComparison.OrdinalIgnoreCase) == 0 || Address.Host == "127.0.0.1";
        _useAny = Address.Host == "0.0.0.0" || _networkInfoProvider.IsFqdn(Address.Host);
    }

    public Uri Address { get; private set; }

    public List<string> GetAvailableAddresses()
    {
        if (_useAny)
        {
            var list = _networkInfoProvider.GetAllNetworkInterfaces()
                                          .Where(x => x.OperationalStatus == OperationalStatus.Up)
                                          .Select(x => x.GetIPProperties())
                                          .SelectMany(x => x.UnicastAddresses)
                                          .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
                                          .Select(x => x.Address.ToString()).ToList();
            list.Add(_networkInfoProvider.DnsGetHostEntry("LocalHost").HostName);
            list.Add("localhost");
            return list;
        }

        if (_useLocalhost)
        {
            return new List<string> {"localhost", "127.0.0.1"};
        }

        return new List<string> {Address.Host};
    }

    public IPAddress GetTargetListenAddress()
    {
        if (_useLocalhost)
        {
            return IPAddress.Loopback;
        }

        if (_useAny)
        {
            return IPAddress.Any;
        }
            
        // Any other host must be an IP literal; IPAddress.Parse throws FormatException for a plain
        // host name.
        return IPAddress.Parse(Address.Host);
    }

    public bool SchemeIsHttps()
    {
        return Address.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
    }
}
