/*
 * Password for the KLConfig account.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class KLConfigAccountSettings
{
    public string Password { get; set; }
}
