using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// The 'WaitForIpAddressesDetectionStep' step is aimed at waiting of detection of virtual machine ip addresses on hypervisor.
/// </summary>
public class WaitForIpAddressesDetectionStep : IDeployStep
{
    private readonly Func<IVirtualMachine> _getVirtualMachine;
    private readonly IComponentLogger _logger;

    /// <summary>
    /// Gets the <see cref="IDeployStep"/> name.
    /// </summary>
    public string Name => nameof(WaitForIpAddressesDetectionStep);

    /// <summary>
    /// <para>Indicates whether step failures should be treated as warnings (that is, the <see cref="IDeployStep"/>
    /// failure does not lead to the <see cref="IDeployment"/> failure).</para>
    /// <para>Always false.</para>
    /// </summary>
    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// <para>The step that is aimed at waiting of detection of virtual machine ip addresses on hypervisor.</para>
    /// </summary>
    /// <param name="getVirtualMachine">A function to get a virtual machine.</param>
    /// <param name="parentComponentLogger">A parent component logger.</param>
    public WaitForIpAddressesDetectionStep(Func<IVirtualMachine> getVirtualMachine, IComponentLogger parentComponentLogger)
    {
        _getVirtualMachine = getVirtualMachine;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    /// <inheritdoc/>
    public IJob Run(ISettingsProvider settingsProvider)
    {
        var virtualMachine = _getVirtualMachine();

        _logger.Debug($"Waiting for ip addresses detection on virtual machine: '{virtualMachine.Name}'");

        // The condition is polled until it holds or the wait times out; on timeout the step fails
        // with a diagnostics error, since TreatErrorAsWarning is false.
        return WaitForConditionJob.Start(Name,
            () => IsVmReachable(virtualMachine, settingsProvider.GetSettingsOrDefault<NetworkListSettings>()),
            () =>
            {
                _logger.Error($"Ip addresses on '{virtualMachine.Name}' were not detected. Step is finished.");
                return new DiagnosticsException(ProblemCodes.WaitingForIpsTimeout, RecommendationCodes.None);
            }).LogAndThrowIfFailed(_logger);
    }

    /// <summary>
    /// True once at least one relevant address shows up. With static adapters configured, only
    /// those addresses count, so an early DHCP address does not end the wait.
    /// </summary>
    private bool IsVmReachable(IVirtualMachine virtualMachine,
                               NetworkListSettings? networkListSettings)
    {
        var allVmIpAddresses = virtualMachine.IPs.ToArray();
        _logger.Trace($"Detected IP addresses: '{allVmIpAddresses.JoinToSemicolonSeparatedString()}'");

        string[] postulatedIpAddresses = allVmIpAddresses;

        if (networkListSettings is not null)
        {
            // Assumes every Static adapter carries StaticIpAddressSettings; reading Value fails
            // when a static adapter has none.
            string[] prefferedIpAddresses = networkListSettings.NetworkSettingsCollection
                .Where(x => x.AddressingType == NetworkAddressingType.Static)
                .Select(x => x.StaticIpAddressSettings.Value.Address)
                .ToArray();

            // With no static adapters, or no network list at all, any detected address is enough.
            if (prefferedIpAddresses.Any())
            {
                _logger.Trace($"Monitoring only the specified static IP addresses: '{prefferedIpAddresses.JoinToSemicolonSeparatedString()}'");

                postulatedIpAddresses = allVmIpAddresses.Intersect(prefferedIpAddresses, StringComparer.Ordinal).ToArray();
            }
        }

        _logger.Trace($"IP addresses to check: '{postulatedIpAddresses.JoinToSemicolonSeparatedString()}'");
        return postulatedIpAddresses.Any();
    }
}
