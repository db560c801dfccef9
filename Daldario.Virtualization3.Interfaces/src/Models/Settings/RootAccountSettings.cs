/*
 * Root account settings; AllowSshAccess is nullable, so null means not specified.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public class RootAccountSettings
{
    public bool? AllowSshAccess { get; set; }

    public string Password { get; set; }
}
