using System.Collections.Generic;
using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Sets the DNS servers, in the order given.
/// </summary>
public class DnsCommand : KlconfigCommand
{
    public DnsCommand(IEnumerable<string> dnsServers, IComponentLogger logger)
        : base($"dns {string.Join(" ", dnsServers)}", logger)
    {
    }
}
