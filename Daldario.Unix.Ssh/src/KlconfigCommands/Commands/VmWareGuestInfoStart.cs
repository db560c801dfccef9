using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Starts reading klconfig commands from the VM's guest info; "vmware_guestinfo stop" ends it.
/// </summary>
public class VmWareGuestInfoStart : KlconfigCommand
{
    public VmWareGuestInfoStart(IComponentLogger logger) : base("vmware_guestinfo start", logger)
    {
    }
}
