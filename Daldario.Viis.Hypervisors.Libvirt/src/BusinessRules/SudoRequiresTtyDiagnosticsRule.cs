/*
 * Runs the given action and rewraps any SshCommandException as a DiagnosticsException, choosing
 * the recommendation from known sudo error text in the message; other exceptions propagate
 * unchanged.
 */
using System;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;

namespace Daldario.Viis.Hypervisors.Libvirt.BusinessRules;

public class SudoRequiresTtyDiagnosticsRule
{
    public static void ApplyTo(Action action)
    {
        try
        {
            action();
        }
        catch (SshCommandException ex) when (ex.Message.Contains("you must have a tty to run sudo"))
        {
            // Filters run top to bottom, so a message matching both sudo texts gets the tty
            // recommendation.
            throw new DiagnosticsException(
                ProblemCodes.AdvanceConfigurationRequired,
                RecommendationCodes.SudoRequiresTtyRecommendation, ex);
        }
        catch (SshCommandException ex) when (ex.Message.Contains("is not in the sudoers file"))
        {
            throw new DiagnosticsException(
                ProblemCodes.AdvanceConfigurationRequired,
                RecommendationCodes.UserNotInSudoers, ex);
        }
        catch (SshCommandException ex)
        {
            // Fallback for SSH failures matching neither text; the original exception stays as
            // inner.
            throw new DiagnosticsException(
                ProblemCodes.AdvanceConfigurationRequired,
                RecommendationCodes.Undefined, ex);
        }
    }
}
