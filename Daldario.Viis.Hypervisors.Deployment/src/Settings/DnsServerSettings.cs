using Daldario.Viis.Hypervisors.SettingsManagement;
using System.Net;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// Describes the parameters of DNS servers.
/// </summary>
public class DnsServerSettings : SimplexSettings
{
    private readonly IEnumerable<string> _alternativeServerAddresses;

    /// <summary>
    /// The parameters of DNS servers.
    /// </summary>
    /// <param name="prefferedServerAddress">
    /// The network address of preffered DNS server.
    /// </param>
    /// <param name="alternativeServerAddresses">
    /// The network addresses of alternative DNS servers.
    /// </param>
    public DnsServerSettings(IPAddress prefferedServerAddress, IEnumerable<IPAddress> alternativeServerAddresses)
    {
        PrefferedServerAddress = prefferedServerAddress.ToString();
        // The projection is deferred: the addresses are turned into strings each time the sequence
        // is enumerated, not copied at construction.
        _alternativeServerAddresses = alternativeServerAddresses.Select(address => address.ToString());
    }

    /// <summary>
    /// Gets network address of preffered DNS server that are applied on deployment.
    /// </summary>
    /// <returns>
    /// Full network address of the 'preffered DNS server'.
    /// </returns>
    public string? PrefferedServerAddress { get; }

    /// <summary>
    /// Gets network address of alternative DNS server that are applied on deployment.
    /// </summary>
    /// <returns>
    /// Full network address of the 'alternative DNS server'.
    /// </returns>
    public string? AlternativeServerAddress =>
        _alternativeServerAddresses.Any() ? _alternativeServerAddresses.First() : null;

    /// <summary>
    /// Returns a DNS server list. Preferable DNS server will be first in list.
    /// </summary>
    public IEnumerable<string> ExtractDnsServerSearchList()
    {
        // The preferred server comes first, then the alternatives in their given order; with no
        // preferred address the list holds only the alternatives.
        var list = new List<string>();
        if (PrefferedServerAddress != null) list.Add(PrefferedServerAddress);
        return list.Concat(_alternativeServerAddresses).ToList();
    }

    /// <summary>
    /// The parameterless constructor leaves the preferred address null and the alternatives empty,
    /// so the search list comes out empty.
    /// </summary>
    private DnsServerSettings()
    {
        PrefferedServerAddress = null;
        _alternativeServerAddresses = Enumerable.Empty<string>();
    }
}
