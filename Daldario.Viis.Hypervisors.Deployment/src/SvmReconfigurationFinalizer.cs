using Daldario.Unix.Ssh.KlconfigCommands;
using Daldario.Unix.Ssh.KlconfigCommands.Commands;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Decider who is responsible for abstract reconfiguring SVM in accordance with needed change.
/// </summary>
public class SvmReconfigurationFinalizer
{
    /// <summary>
    /// Mark a reconfiguration which is going to be done.
    /// </summary>
    /// <param name="finalAction">Needed reconfiguration.</param>
    public void RegisterRequestFor(ReconfigurationFinalActions finalAction)
    {
        // Requests are OR-ed into a flag set, so repeated or overlapping requests collapse and
        // never remove an earlier request.
        _requestedCompletionActions |= finalAction;
    }

    /// <summary>
    /// Create a series of SSH commands that perform critical reconfiguration.
    /// </summary>
    /// <remarks>
    /// Some SVM settings may be completed by executing instruction inside SVM without
    /// restarting the virtual machine.
    /// </remarks>
    public IEnumerable<ISshCommand> CreateSshCommandsToCompleteReconfiguration(
        IComponentLogger logger)
    {
        // With nothing requested, an empty read-only collection is returned, so callers can always
        // enumerate the result.
        if (_requestedCompletionActions == ReconfigurationFinalActions.NoAction)
        {
            return Enumerable.Empty<ISshCommand>().ToReadOnlyCollection();
        }

        var commands = new List<ISshCommand>();

        // The order is fixed: Adenoid, then sshd, then the network service last, regardless of the
        // order in which requests were registered. Each flag adds at most one command.
        commands.AddIf(
            () => _requestedCompletionActions.HasFlag(ReconfigurationFinalActions.ScanServerRestart),
            new ManageServicesCommand(ServiceName.Adenoid, ServiceAction.Restart, logger));

        commands.AddIf(
            () => _requestedCompletionActions.HasFlag(ReconfigurationFinalActions.SshDaemonRestart),
            new ManageServicesCommand(ServiceName.Sshd, ServiceAction.Restart, logger));

        commands.AddIf(
            () => _requestedCompletionActions.HasFlag(ReconfigurationFinalActions.NetworkRestart),
            new ManageServicesCommand(ServiceName.Network, ServiceAction.Restart, logger));

        return commands.ToReadOnlyCollection();
    }

    private ReconfigurationFinalActions _requestedCompletionActions;

    public ReconfigurationFinalActions RequestedCompletionActions => _requestedCompletionActions;
}
