/*
 * Stops the SVM, used as the rollback of the start step. An already stopped machine yields a
 * completed job at once; otherwise a stop attempt is polled until the machine reports stopped or
 * five minutes pass.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Шаг развертывания: Остановить виртуальную машину.
/// </summary>
public class StopVirtualMachineStep : IDeployStep
{
    private readonly Func<IVirtualMachine> _getVirtualMachine;
    private readonly IComponentLogger _logger;

    /// <summary>
    /// Шаг развертывания: Остановить виртуальную машину.
    /// </summary>
    public StopVirtualMachineStep(Func<IVirtualMachine> getVirtualMachine, IComponentLogger logger)
    {
        _logger = logger;
        _getVirtualMachine = getVirtualMachine;
    }

    /// <inheritdoc/>
    public IJob Run(ISettingsProvider settingsProvider)
    {
        _logger.Debug("Stop virtual machine has been started");

        // The VM is resolved when Run is called, not when the step is constructed.
        var virtualMachine = _getVirtualMachine();

        if (virtualMachine.IsStopped())
        {
            _logger.Warn("Virtual machine has been already stopped.");

            return new CompletedJob();
        }

        // Every five seconds a fresh Stop is issued and awaited before the state is read. The
        // five-minute timeout, not a fixed count, bounds the attempts, and then the
        // TimeoutException is thrown.
        return WaitForConditionJobEx.Start(
            "Stopping VM",
            checkCondition: () =>
            {
                try
                {
                    virtualMachine.Stop().WaitCompletion();

                    return virtualMachine.IsStopped();
                }
                catch (Exception exception)
                {
                    // Failures are only logged and count as not yet stopped, so a transient error
                    // leads to another attempt instead of ending the step.
                    _logger.Warn(exception, $"Failed to stop VM");

                    return false;
                }
            },
            getExceptionToThrowOnTimeout: () => new TimeoutException("Failed to stop VM due to timeout"),
            timeout: TimeSpan.FromMinutes(5),
            pollInterval: TimeSpan.FromSeconds(5));
    }

    /// <inheritdoc/>
    public string Name => "Stop virtual machine step";

    /// <inheritdoc/>
    public bool TreatErrorAsWarning => false;
}
