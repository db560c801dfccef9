/*
 * Groups root and KLConfig account settings.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class SvmAccountsSettings
{
    public RootAccountSettings RootAccount { get; set; }

    public KLConfigAccountSettings KLConfigAccount { get; set; }
}
