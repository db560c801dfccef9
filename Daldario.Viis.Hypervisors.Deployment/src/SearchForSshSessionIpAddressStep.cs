/*
 * Finds which of a virtual machine's IP addresses accepts an SSH login with the configured
 * credentials and stores it in SshSessionIpAddress. Run starts a polling job that checks every 5
 * seconds for up to 10 minutes. Each poll fetches the current addresses, drops those that do not
 * parse, and queues one connection attempt per address through JobQueueProcessor. Each attempt
 * opens and then disposes an SSH client, recording the address on success and logging failures as
 * warnings. Polling ends once an address is recorded; on timeout a DiagnosticsException is thrown.
 */
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Deployment
{
    /// <summary>
    /// Contains logic that allows you to search for SSH session IP address.
    /// </summary>
    public class SearchForSshSessionIpAddressStep : IDeployStep
    {
        /// <summary>
        /// Called again on every poll, so addresses that appear later, for example while the
        /// machine boots, are picked up.
        /// </summary>
        private readonly Func<IEnumerable<string>> _getVirtualMachineIpAddresses;
        private readonly Func<ISettingsProvider, CredentialSettings> _getCredentialSettings;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly IComponentLogger _logger;
        /// <inheritdoc/>
        public string Name => nameof(SearchForSshSessionIpAddressStep);

        /// <summary>
        /// The IP address at which an SSH session could be established.
        /// </summary>
        public string SshSessionIpAddress { get; private set; }

        /// <inheritdoc/>
        public bool TreatErrorAsWarning => false;


        /// <summary>
        /// Initializes a new instance of the <see cref="SearchForSshSessionIpAddressStep"/> class.
        /// </summary>
        public SearchForSshSessionIpAddressStep(
            Func<IEnumerable<string>> getVirtualMachineIpAddresses,
            Func<ISettingsProvider, CredentialSettings> getCredentialSettings,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger)
        {
            _getVirtualMachineIpAddresses = getVirtualMachineIpAddresses;
            _getCredentialSettings = getCredentialSettings;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <inheritdoc/>
        public IJob Run(ISettingsProvider settingsProvider)
        {
            return WaitForConditionJobEx.Start(
                "Search for SSH session IP address",
                checkCondition: () =>
                {
                    var virtualMachineIpAddresses =
                        _getVirtualMachineIpAddresses().SelectNonDefault(ip =>
                        {
                            // Entries that do not parse are logged and mapped to null, which
                            // leaves them out of the attempts.
                            if (HostAddress.TryCreate(ip, out HostAddress result))
                            {
                                return result;
                            }

                            _logger.Warn("Cannot parse SVM IP address: " + ip);

                            return null;
                        })
                        .ToReadOnlyCollection();

		    _logger.Debug(SvmInfoTextProvider.GetSvmIpAddressLogString(virtualMachineIpAddresses.JoinToString(", ")));

                    // Each entry is a factory, so an attempt starts only when JobQueueProcessor
                    // invokes it. The credentials are also read from the settings provider at that
                    // moment.
                    var tryEstablishConnectionJobs = virtualMachineIpAddresses.Select<HostAddress, Func<IJob>>(
                        (proposedSshSessionIpAddress) =>
                        {
                            return () => TryEstablishConnection(
                                proposedSshSessionIpAddress.AsString,
                                _getCredentialSettings(settingsProvider));
                        })
                        .ToReadOnlyCollection();

                    var connectionAttemptsJob = JobQueueProcessor.Start(tryEstablishConnectionJobs, _logger);
                    // Blocks this poll until every attempt has finished, so the check below sees
                    // all results of this round. With no valid addresses nothing is queued, and
                    // the condition stays false.
                    connectionAttemptsJob.WaitCompletion();

                    // If several addresses succeed, the property holds whichever attempt assigned
                    // it last.
                    return SshSessionIpAddress != null;
                },
                getExceptionToThrowOnTimeout: () => new DiagnosticsException(
                    ProblemCodes.GetSessionIpAddressFailed,
                    RecommendationCodes.CheckConfiguration),
                timeout: TimeSpan.FromMinutes(10),
                pollInterval: TimeSpan.FromSeconds(5));
        }

        private IJob TryEstablishConnection(string virtualMachineIpAddress, CredentialSettings virtualMachineConnectionCredentials)
        {
            return TaskJob.StartNew("TryEstablishConnection",
                (progressToken, cancellationToken) =>
                {
                    string virtualMachineUserName = virtualMachineConnectionCredentials.UserName;
                    string password = virtualMachineConnectionCredentials.Password;
                    string connectionParameters = $"address: {virtualMachineIpAddress}, userName: {virtualMachineUserName}, password: ***";

                    try
                    {
                        // The client only proves that login works and is disposed as soon as the
                        // lambda ends.
                        using var sshClient = _sshClientFactory.GetConnected(
                            virtualMachineIpAddress,
                            new Maybe<ServicePort>(),
                            virtualMachineUserName,
                            password,
                            true,
                            virtualMachineIpAddress,
                            false,
                            _logger,
                            1u);
                        // Reached only when GetConnected returned without throwing.
                        SshSessionIpAddress = virtualMachineIpAddress;
                    }
                    catch (SshException ex)
                    {
                        // Failures are logged and never rethrown, so the attempt job completes
                        // without an error either way.
                        _logger.Warn($"Connection could not be established using provided parameters: '{connectionParameters}', " +
                                     $"Code = '{ex.SshErrorCode}'");
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"Unexpected error has been occurred during ssh connection " +
                                     $"establishing with following parameters: '{connectionParameters}'. " +
                                       $"Exception details: {ex}");
                    }
                },
                _logger);
        }
    }
}
