/*
 * Creates a Nutanix image record, uploads the image file into it, and polls until the image
 * reports a VM disk id. The image record is created and awaited synchronously inside Run, before
 * any job is returned. The upload and the poll then run as two queued jobs. ImageUuid and
 * ImageVmDiskId are set by the poll, and later steps read them through delegates.
 */
using System;
using System.Linq;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Nutanix.Extensions;
using Daldario.Viis.Hypervisors.Nutanix.Interfaces;
using Daldario.Viis.Hypervisors.Nutanix.Models.V20;
using Daldario.Viis.Hypervisors.Nutanix.NutanixVirtualMachineHypervisor;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Nutanix.Deployment;

public class NutanixUploadImageStep : IDeployStep
{
    private readonly IComponentLogger _logger;
    private readonly INutanixApiClient _apiClient;
    private readonly Action<IDeployStep> _registerRollbackStep;

    public NutanixUploadImageStep(INutanixApiClient apiClient, Action<IDeployStep> registerRollbackStep, IComponentLogger parentComponentLogger)
    {
        _apiClient = apiClient;
        _registerRollbackStep = registerRollbackStep;
        _logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    public string Name => "NutanixUploadImageStep";

    public bool TreatErrorAsWarning => false;

    public string ImageUuid { get; set; }

    public string ImageVmDiskId { get; set; }

    public IJob Run(ISettingsProvider settingsProvider)
    {
        var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();

        // For an SVM named svm1 the image name is "Image for svm1".
        var imageName = $"Image for {svmGeneralSettings.Name}";
        TaskIdDtoV2 createImageTask = _apiClient.CreateImageV2Async(imageName).GetResult();
        createImageTask.AsJob(_apiClient, _logger).LogAndThrowIfFailed(_logger).WaitCompletion();

        TaskResultDtoV2 getTaskResult = _apiClient.GetTaskV2Async(createImageTask.TaskUuid).GetResult();
        // Uses FirstOrDefault, so any extra entities in the task result are ignored; a null or
        // empty list gives null.
        string imageUuid = getTaskResult.EntityList?.FirstOrDefault()?.EntityId;
        if (imageUuid == null)
        {
            _logger.Error("Failed to create image, failed to get created image uuid");
            throw new DiagnosticsException();
        }
        // The rollback is registered as soon as the image exists and before the upload, so a
        // failed upload still deletes the image. The lambda captures the local uuid, not the
        // property.
        _registerRollbackStep(new NutanixDeleteImageStep(_apiClient, () => imageUuid, _logger));

        return JobQueueProcessor.Start(
        [
            () =>
            {
                return TaskJob.StartNew(Name, (progressToken, cancellationToken) =>
                {
                    // Forwards the upload percentage to the job's progress token.
                    Action<int> progressCallback = (int newPercent) =>
                    {
                        progressToken.Progress = newPercent;
                    };
                    
                    // The image path is read inside the job, at upload time.
                    var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();

                    _logger.Debug("Start uploading image " + imageUploadingSettings.ImagePath);
                    _apiClient.UploadImageV08Async(
                        progressCallback,
                        cancellationToken.GetCancellationToken(),
                        imageUuid,
                        imageUploadingSettings.ImagePath,
                        ((NutanixVirtualDisk)svmGeneralSettings.SvmDisk).Id)
                    .GetResult();
                }, _logger);
            },
            () =>
            {
                // The two TimeSpans, 5 minutes and 3 seconds, go to the wait job with the check.
                // The other lambda throws a DiagnosticsException with ImageUploadFailed.
                return WaitForConditionJob.Start("Wait for image to obtain vm_disk_id", () =>
                {
                    var imageInfo = _apiClient.GetImageV2Async(imageUuid).GetResult();

                    // Both properties are overwritten on every poll; ImageVmDiskId stays null
                    // until the image reports a disk.
                    ImageUuid = imageInfo.Uuid;
                    ImageVmDiskId = imageInfo.VmDiskId;

                    return ImageVmDiskId != null;
                }, () => throw new DiagnosticsException(problemCode: ProblemCodes.ImageUploadFailed, recommendationCode: RecommendationCodes.ToDo), TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(3));
            }
        ], _logger, false, Name);
    }
}
