/*
 * Main and alternative DNS server strings.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class DnsSettings
{
    public string Main { get; set; }

    public string Alternative { get; set; }
}
