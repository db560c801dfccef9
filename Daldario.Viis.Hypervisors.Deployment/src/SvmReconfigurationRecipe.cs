/*
 * Immutable result pairing whether the SVM must be restarted with the SSH commands that apply a
 * reconfiguration.
 */
using System.Collections.ObjectModel;

using Daldario.Unix.Ssh.KlconfigCommands;

namespace Daldario.Viis.Hypervisors.Deployment;

public class SvmReconfigurationRecipe
{
    public SvmReconfigurationRecipe(
        bool isSvmRestartRequired,
        ReadOnlyCollection<ISshCommand> reconfigurationCommands)
    {
        IsSvmRestartRequired = isSvmRestartRequired;
        ReconfigurationCommands = reconfigurationCommands;
    }

    public bool IsSvmRestartRequired { get; }

    /// <summary>
    /// Read-only; the recipe does not change after construction.
    /// </summary>
    public ReadOnlyCollection<ISshCommand> ReconfigurationCommands { get; }
}
