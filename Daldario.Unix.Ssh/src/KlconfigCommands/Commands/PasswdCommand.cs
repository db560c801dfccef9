using System;
using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

public enum SvmAccountType
{
    Klconfig,
    Root
}

/// <summary>
/// Sets the account's password; the password goes on the command's input, not its command line.
/// </summary>
public class PasswdCommand : KlconfigCommand
{
    private readonly string _password;

    public PasswdCommand(SvmAccountType accountType, string password, IComponentLogger logger)
        : base($"passwd {accountType.ToString().ToLowerInvariant()}", logger)
    {
        _password = password;
    }

    public override Func<string, string> InteractiveResponse => _ => _password + "\n";
}
