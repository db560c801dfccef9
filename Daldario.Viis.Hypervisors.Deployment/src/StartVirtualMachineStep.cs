/*
 * Deployment step that starts the SVM inside a job, optionally checking host memory first and
 * mapping start failures to diagnostic problem codes. After a successful start it passes a stop
 * step for the same machine to the registration callback, so the caller can roll the start back.
 * The shorter constructor registers nothing.
 */
using Daldario.Viis.Hypervisors.Common;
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
/// Шаг развертывания: Запустить виртуальную машину.
/// </summary>
public class StartVirtualMachineStep : VirtualMachineStepBase
{
    /// <summary>
    /// Supplies the free physical memory figure and decides whether the OpenStack-specific problem
    /// code is used.
    /// </summary>
    private readonly IHypervisor _hypervisor;
    /// <summary>
    /// Called at most once per run, and only after a start that this step itself performed
    /// succeeds.
    /// </summary>
    private readonly Action<StopVirtualMachineStep> _registerRollbackStep;
    private readonly IComponentLogger _logger;

    #region Public Interface

    /// <summary>
    /// Шаг развертывания: Запустить виртуальную машину.
    /// </summary>
    public StartVirtualMachineStep(
        IHypervisor hypervisor,
        Func<IVirtualMachine> getVirtualMachine,
        IComponentLogger parentComponentLogger)

        : this(
            hypervisor,
            getVirtualMachine,
            registerRollbackStep: Actions<StopVirtualMachineStep>.DoNothing,
            parentComponentLogger)
    {
    }

    /// <summary>
    /// Шаг развертывания: Запустить виртуальную машину.
    /// </summary>
    public StartVirtualMachineStep(
        IHypervisor hypervisor,
        Func<IVirtualMachine> getVirtualMachine,
        Action<StopVirtualMachineStep> registerRollbackStep,
        IComponentLogger parentComponentLogger)

    : base(getVirtualMachine, parentComponentLogger)
    {
        _hypervisor = hypervisor;

        _registerRollbackStep = registerRollbackStep;

        // Child logger passed to the job and to LogAndThrowIfFailed; the inherited Logger writes
        // the other messages.
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    #endregion Public Interface

    #region Protected Members

    /// <inheritdoc/>
    protected override IJob DoStep(ISettingsProvider settingsProvider)
    {
        return TaskJob.StartNew(
            "Starting virtual machine",
            (progressToken, cancellationToken) =>
            {
                IVirtualMachine virtualMachine = VirtualMachine;

                // An already running VM ends the job without error and without registering a
                // rollback, so a later rollback cannot stop a machine this step did not start.
                if (virtualMachine.IsRunning())
                {
                    Logger.Warn("Virtual machine has been already started.");
                    return;
                }

                var availablePhysicalMemory = _hypervisor.AvailablePhysicalMemory;

                Logger.Debug($"Available physical memory in bytes: {availablePhysicalMemory}");

                // ResultOr falls back to true when no MemoryChecksSettings exist, so the check
                // runs only when those settings are present and DisableMemoryChecks is false.
                if (!settingsProvider.GetMaybeSettings<MemoryChecksSettings>()
                        .ResultOr(memoryCheckSettings => memoryCheckSettings.DisableMemoryChecks, true))
                {
                    CheckThereIsEnoughMemory(availablePhysicalMemory, settingsProvider);
                }

                try
                {
                    // Forwards progress and cancellation, blocks until the start job finishes,
                    // then throws if it failed.
                    virtualMachine
                        .Start()
                        .SendProgressTo(progressToken)
                        .HandleCancellationRequestFrom(cancellationToken)
                        .WaitCompletion()
                        .LogAndThrowIfFailed(_logger);
                }
                catch (Exception exception)
                {
                    // A job error with the insufficient-memory code becomes a diagnostic with a
                    // sizing recommendation. Existing diagnostics are rethrown unchanged, and
                    // anything else becomes a generic start failure that includes support
                    // recommendations.
                    if ((exception as JobException)?.ErrorCode is (int)ProblemCodes.VmStartupErrorInsufficientMemory)
                    {
                        throw new DiagnosticsException(
                            ProblemCodes.VmStartupErrorInsufficientMemory,
                            RecommendationCodes.ChooseAdequateOperationMemorySizeAndTryAgainOrUseDifferentVmConfiguration);
                    }

                    if (exception is DiagnosticsException)
                    {
                        throw;
                    }

                    throw new DiagnosticsException(
                        ProblemCodes.FailedToStartService,
                        forceIncludingSupportRecommendations: true);
                }

                // Captures this exact VM instance so the rollback stops the machine started here
                // rather than resolving it again.
                _registerRollbackStep(
                    new StopVirtualMachineStep(
                        getVirtualMachine: () => virtualMachine,
                        Logger.ParentComponentLogger()));
            },
            _logger);
    }

    #endregion Protected Members

    #region Private Members

    private void CheckThereIsEnoughMemory(long availablePhysicalMemory, ISettingsProvider settingsProvider)
    {
        // Equality counts as too little: with 4096 available and a configured size of 4096, the
        // step fails.
        if (availablePhysicalMemory <= settingsProvider.GetSettings<SvmGeneralSettings>().RandomAccessMemorySize)
        {
            Logger.Error("There is not enough physical memory to start VM.");

            // OpenStack hosts get a cluster-wide recommendation; other hypervisors get a plain
            // free-memory one.
            if (_hypervisor.HypervisorType.IsOpenStackPlatform())
            {
                throw new DiagnosticsException(
                    ProblemCodes.NotEnoughRandomAccessMemoryOpenStack,
                    RecommendationCodes.FreeUpClusterMemoryAndTryAgain);
            }

            throw new DiagnosticsException(
                ProblemCodes.NotEnoughRandomAccessMemory,
                RecommendationCodes.FreeUpMemoryAndTryAgain);
        }
    }

    #endregion Private Members
}
