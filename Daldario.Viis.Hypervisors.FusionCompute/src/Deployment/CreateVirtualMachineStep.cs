/*
 * Runs the first FusionCompute deployment stage as a queue of two jobs: an import call for the
 * host's site and the configured disk, then polling until the import's server lease reports
 * "ready". ImportVmResult is the state the two jobs share: the first job sets it and the second
 * reads its lease URN, so they must run in this order. Rollback of the import goes through the
 * caller's callback, and the import result stays readable on the step after it finishes.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.FusionCompute.Extensions;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.SettingsManagement.Extensions;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.FusionCompute.Deployment;

/// <summary>
/// Starts the VM import, registers cancelling the import task as a rollback step, then waits until
/// the server lease is ready for upload.
/// </summary>
public class CreateVirtualMachineStep : IDeployStep
{
    private readonly IComponentLogger _logger;
    private readonly FcApiClient _apiClient;
    private readonly FcHost _host;
    /// <summary>
    /// Callback that queues rollback steps; this step only adds to it.
    /// </summary>
    private readonly Action<IDeployStep> _registerRollbackStep;

    public CreateVirtualMachineStep(FcApiClient apiClient, FcHost host, Action<IDeployStep> registerRollbackStep, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _host = host;
        _registerRollbackStep = registerRollbackStep;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => nameof(CreateVirtualMachineStep);

    /// <summary>
    /// A failure of this step counts as an error, not a warning.
    /// </summary>
    public bool TreatErrorAsWarning => false;

    /// <summary>
    /// Null until the first job has finished the import call.
    /// </summary>
    public ImportVmResultDto ImportVmResult { get; private set; }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
        // The cast throws unless the configured disk is an FcVirtualDisk.
        var svmDisk = (FcVirtualDisk) svmGeneralSettings.SvmDisk;

        // With continueOnError false, a failed import stops the queue, so the lease poll never
        // runs while ImportVmResult is still null.
        return JobQueueProcessor.Start(new Func<IJob>[]
        {
            () => TaskJob.StartNew("1", (token, cancellationToken) =>
            {
                // GetResult blocks this job until the import call completes. DNS settings may be
                // absent (default used), while the network list settings must be present.
                ImportVmResult = _apiClient.ImportVirtualMachineAsync(
                    _host.SiteUrn,
                    _host.Urn,
                    svmDisk.Urn,
                    svmGeneralSettings.Name,
                    svmGeneralSettings.Version,
                    settingsProvider.GetSettingsOrDefault<DnsServerSettings>(),
                    settingsProvider.GetSettings<NetworkListSettings>()).GetResult();

                // Registered right after the import call, so a later failure, including the lease
                // wait, cancels the import task.
                _registerRollbackStep(new CancelJobStep(ImportVmResult.AsJob(_apiClient)));
            }, _logger),
            () => WaitForConditionJob.Start("2",
                () => _apiClient.GetServerLeaseAsync(ImportVmResult.ServerLeaseUrn).GetResult().State == "ready",
                () => new TimeoutException("The server lease was not prepared in time.")),
        }, _logger, continueOnError: false, optionalName: Name);
    }
}
