/*
 * Builds a klconfig service command from two enums, turning each enum member's name into its
 * argument.
 */
using System.Text.RegularExpressions;
using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Each member name becomes an argument through ToArgument, e.g. RestrictedShell gives
/// restricted_shell and Sshd gives sshd.
/// </summary>
public enum ServiceName
{
    Adenoid,
    Sshd,
    Network,
    Networking,
    RestrictedShell,
    AdministrativeInterface,
    Sva
}

public enum ServiceAction
{
    Restart,
    Stop
}

/// <summary>
/// "klconfig service &lt;name&gt; &lt;action&gt;", names in lower case with underscores (restricted_shell).
/// </summary>
public class ManageServicesCommand : KlconfigCommand
{
    public ManageServicesCommand(ServiceName serviceName, ServiceAction serviceAction, IComponentLogger logger)
        : base($"service {ToArgument(serviceName.ToString())} {ToArgument(serviceAction.ToString())}", logger)
    {
        ServiceName = serviceName;
        ServiceAction = serviceAction;
    }

    public ServiceName ServiceName { get; }

    public ServiceAction ServiceAction { get; }

    /// <summary>
    /// Inserts an underscore only between a lower-case letter and a following capital, then
    /// lower-cases: AdministrativeInterface becomes Administrative_Interface, then
    /// administrative_interface.
    /// </summary>
    private static string ToArgument(string name) => Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", "_").ToLowerInvariant();
}
