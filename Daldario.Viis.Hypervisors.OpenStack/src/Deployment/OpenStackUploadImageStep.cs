/*
 * Deployment step that obtains the project's shared image and waits until OpenStack reports it
 * usable. Run queues two jobs in order. The first is the manager's UploadImage, whose callback
 * stores the image id in ImageUuid. The second polls the image status every 3 seconds for up to 5
 * minutes. A status of "error" fails at once, a status of "active" ends the wait, and a timeout
 * throws a DiagnosticsException with ImageStatusActiveRequestTimeout.
 */
using System;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
    public class OpenStackUploadImageStep : IDeployStep
    {
        private readonly IComponentLogger _logger;
        private readonly IProjectClient _projectClient;
        private readonly Action<IDeployStep> _registerRollbackStep;
        private readonly OpenStackImageUploadManager _openStackImageUploadManager;

        public OpenStackUploadImageStep(IProjectClient projectClient, Action<IDeployStep> registerRollbackStep,
            OpenStackImageUploadManager openStackImageUploadManager,
            IComponentLogger parentComponentLogger)
        {
            _projectClient = projectClient;
            _registerRollbackStep = registerRollbackStep;
            _openStackImageUploadManager = openStackImageUploadManager;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public string Name => "OpenStackUploadImageStep";
        public bool TreatErrorAsWarning => false;

        /// <summary>
        /// The first queued job sets this value, and the polling job reads it. The order of the
        /// queued jobs therefore matters.
        /// </summary>
        public string? ImageUuid { get; set; }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () => _openStackImageUploadManager.UploadImage(settingsProvider, _projectClient, _registerRollbackStep, 
                    imageUuid => { ImageUuid = imageUuid; }),
                () => WaitForConditionJob.Start("Wait for active image status", () =>
                {
                    // The null-forgiving operator assumes the upload job has finished and set
                    // ImageUuid before polling starts.
                    var image = _projectClient.GetImage(ImageUuid!, null).GetResult();
                    // Status strings are compared ignoring case, so "ERROR" also fails the step.
                    // Any status other than error or active keeps the poll waiting.
                    if (string.Equals(image.Status, "error", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("Failed to create image for SVM");
                    }

                    return string.Equals(image.Status, "active", StringComparison.OrdinalIgnoreCase);
                }, () => throw new DiagnosticsException(ProblemCodes.ImageStatusActiveRequestTimeout), 
                    TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(3))
            }, _logger, false, Name);
        }
    }
}
