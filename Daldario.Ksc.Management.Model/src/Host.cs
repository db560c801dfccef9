/*
 * Mutable record of one host's names, domains and IP address as strings, plus the integer
 * identifier of its group.
 */
namespace Daldario.Ksc.Management.Model;

public class Host
{
    public string HostName { get; set; }
    public string DisplayName { get; set; }

    public int GroupId { get; set; }

    public string NetBiosName { get; set; }
    public string Domain { get; set; }
    public string DnsDomain { get; set; }
    public string DnsName { get; set; }
    public string IpAddress { get; set; }
}
