using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Allows or forbids root logins over SSH.
/// </summary>
public class PermitRootLoginCommand : KlconfigCommand
{
    public PermitRootLoginCommand(bool isPermitted, IComponentLogger logger)
        : base($"permit_root_login {(isPermitted ? "yes" : "no")}", logger)
    {
    }
}
