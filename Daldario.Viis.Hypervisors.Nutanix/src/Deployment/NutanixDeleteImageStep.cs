/*
 * Deletes a Nutanix image and waits for the delete task to finish. The deployment uses this step
 * both as its last step and as the rollback registered after an image is created.
 */
using System;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Nutanix.Extensions;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Nutanix.Deployment;

public class NutanixDeleteImageStep : IDeployStep
{
    private readonly INutanixApiClient _apiClient;
    private readonly Func<string> _getImageUuid;
    private readonly IComponentLogger _logger;

    public NutanixDeleteImageStep(INutanixApiClient apiClient, Func<string> getImageUuid, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _getImageUuid = getImageUuid;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => "NutanixDeleteImageStep";

    public bool TreatErrorAsWarning => false;

    public IJob Run(ISettingsProvider settingsProvider)
    {
        // The uuid delegate is called at run time, so the step picks up a value that was set after
        // it was constructed.
        var deleteImageJob = _apiClient.DeleteImageV2Async(_getImageUuid()).GetResult().AsJob(_apiClient, _logger);
        var job = deleteImageJob.LogAndThrowIfFailed(_logger);
        return job.WaitCompletion();
    }
}
