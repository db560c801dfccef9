/*
 * Settings applied to one SVM: its name, password, Ksc, account and DNS settings.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class SvmSettings
{
    public string Name { get; set; }

    public string Password { get; set; }

    public KscSettings KscSettings { get; set; }

    public SvmAccountsSettings SvmAccountsSettings { get; set; }

    public DnsSettings DnsSettings { get; set; }
}
