/*
 * Checks a newly deployed security VM by polling its addresses with SSH logins until one succeeds
 * or ten minutes pass. Run reads the credentials once from the settings provider, then hands a
 * condition to WaitForConditionJobEx. Each poll calls the machine getter again, so addresses that
 * appear later are picked up. CanLogIn turns any connection failure into a warning and false, so
 * one refusing address does not end the wait. Only the timeout ends it, with a diagnostics
 * exception.
 */
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Last deployment step: the security virtual machine counts as working once one of its addresses
/// accepts an SSH login with the given account, which the configuration has just set.
/// </summary>
public class ValidateSvmFunctionalityStep : IDeployStep
{
    private readonly ISshClientFactory _sshClientFactory;
    /// <summary>
    /// A getter rather than a machine, so each poll sees the machine's current address list; the
    /// constructor never calls it.
    /// </summary>
    private readonly Func<IVirtualMachine> _getSvm;
    private readonly Func<ISettingsProvider, CredentialSettings> _getCredentialSettings;
    private readonly IComponentLogger _logger;

    public ValidateSvmFunctionalityStep(
        ISshClientFactory sshClientFactory,
        Func<IVirtualMachine> getSvm,
        Func<ISettingsProvider, CredentialSettings> getCredentialSettings,
        IComponentLogger parentComponentLogger)
    {
        _sshClientFactory = sshClientFactory;
        _getSvm = getSvm;
        _getCredentialSettings = getCredentialSettings;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => nameof(ValidateSvmFunctionalityStep);

    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// Tries every address of the machine every 5 seconds, for up to 10 minutes.
    /// </summary>
    public IJob Run(ISettingsProvider settingsProvider)
    {
        var credentials = _getCredentialSettings(settingsProvider);
        return WaitForConditionJobEx.Start(
            "Validate SVM functionality",
            checkCondition: () => _getSvm().IPs.ToList().Any(ipAddress => CanLogIn(ipAddress, credentials)),
            getExceptionToThrowOnTimeout: () => new DiagnosticsException(
                ProblemCodes.SvmNoAgentConnection,
                RecommendationCodes.CheckSvmAvailability),
            timeout: TimeSpan.FromMinutes(10),
            pollInterval: TimeSpan.FromSeconds(5));
    }

    private bool CanLogIn(string ipAddress, CredentialSettings credentials)
    {
        try
        {
            // The connected client is disposed right away; all that matters is whether connecting
            // throws.
            using var sshClient = _sshClientFactory.GetConnected(ipAddress, new Maybe<ServicePort>(), credentials.UserName,
                credentials.Password, true, ipAddress, false, _logger, 1u);
            _logger.Debug($"SVM accepts logins at {ipAddress}");
            return true;
        }
        catch (Exception exception)
        {
            // Logged as a warning, not rethrown, so the remaining addresses and later polls still
            // run.
            _logger.Warn($"SVM does not accept the login of '{credentials.UserName}' at {ipAddress}: {exception.Message}");
            return false;
        }
    }
}
