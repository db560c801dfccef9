/*
 * Shares one image per OpenStack project among all SVMs deployed into that project. The first
 * UploadImage job for a project creates the image, registers a rollback step that deletes it and
 * starts the upload. Later jobs for the same project only add their own progress handler and wait
 * on the same upload task. Each project's state sits in an ImageUploadInfo, and the code locks on
 * that object while reading or changing it. DeleteImage counts down the project's SVMs and removes
 * the image once none remain, while ForceDeleteAllImages_NoThrow removes every recorded image
 * whatever the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using OpenstackClient.Interfaces;

namespace Daldario.Viis.Hypervisors.OpenStack.Deployment
{
    public class OpenStackImageUploadManager
    {
        private readonly IComponentLogger _logger;
        /// <summary>
        /// The keys are project ids. The dictionary is filled only in the constructor, so looking
        /// up a project id that was not passed in throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<string, ImageUploadInfo> _projectIdToImageUploadInfo;

        public OpenStackImageUploadManager(IDictionary<string, int> projectIdToSvmCount, IComponentLogger parentComponentLogger)
        {
            // Each project starts with its SVM count. For example, {"p1": 3} gives one entry whose
            // image survives until DeleteImage has run three times for p1.
            _projectIdToImageUploadInfo = projectIdToSvmCount
                .ToDictionary(x => x.Key, x => new ImageUploadInfo(x.Value));
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob UploadImage(ISettingsProvider settingsProvider, IProjectClient projectClient, 
            Action<IDeployStep> registerRollbackStep, Action<string> setImageUuid)
        {
            return TaskJob.StartNew("UploadImage", (progressToken, cancellationToken) =>
            {
                var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
                var imageName = $"Image for {svmGeneralSettings.Name}";
                var imageUploadingSettings = settingsProvider.GetSettings<ImageUploadingSettings>();

                var imageUploadInfo = _projectIdToImageUploadInfo[projectClient.ProjectDetails!.Id];

                // The lock makes a single job per project create the image. Image creation runs
                // while the lock is held, so jobs for the same project queue behind it, but the
                // upload is only started here and is awaited after the lock is released.
                lock (imageUploadInfo)
                {
                    if (imageUploadInfo.ProjectClient == null)
                    {
                        // This handler forwards progress to the job that created the image. Jobs
                        // that join later append their own handlers to it.
                        Action<int> progressChangedAction = newPercent =>
                        {
                            progressToken.Progress = newPercent;
                        };
                        imageUploadInfo.ProgressChangedAction = progressChangedAction;

                        var image = projectClient.CreateImage(imageName).GetResult();
                        // Marked as started only once the image exists, so that after a failed
                        // creation the next SVM of the project creates it again.
                        imageUploadInfo.ProjectClient = projectClient;
                        imageUploadInfo.ImageUuid = image.Id;
                        _logger.Info($"Image created with id {imageUploadInfo.ImageUuid} " +
                                     $"for project {projectClient.ProjectDetails?.Name}");

                        registerRollbackStep(new OpenStackDeleteImageStep(projectClient, this));

                        _logger.Info($"Start uploading image with id {imageUploadInfo.ImageUuid} " +
                                     $"for project {projectClient.ProjectDetails?.Name}");

                        // The progress delegate is passed as a getter, so whatever the property
                        // holds when the getter is invoked is used, including handlers appended
                        // later by jobs that join.
                        var uploadImageTask = projectClient.UploadImage(
                                () => imageUploadInfo.ProgressChangedAction,
                                cancellationToken.GetCancellationToken(),
                                image.Id,
                                imageUploadingSettings.ImagePath);
                        imageUploadInfo.UploadImageTask = uploadImageTask;
                    }
                    else
                    {
                        _logger.Info($"Image already created {imageUploadInfo.ImageUuid} " +
                                     $"for project {projectClient.ProjectDetails?.Name}");

                        // Delegate combination makes this joining job's token receive the same
                        // percentages as the creating job's token.
                        imageUploadInfo.ProgressChangedAction += newPercent =>
                        {
                            progressToken.Progress = newPercent;
                        };
                    }
                }

                // Waiting outside the lock lets other jobs join while the upload runs. Every job
                // waits on the same task, so an upload failure surfaces in each of them.
                imageUploadInfo.UploadImageTask?.GetResult();
                setImageUuid(imageUploadInfo.ImageUuid);
            }, _logger);
        }

        public IJob DeleteImage(ISettingsProvider settingsProvider, IProjectClient projectClient)
        {
            return TaskJob.StartNew("Delete SVM image", (progressToken, cancellationToken) =>
            {
                _logger.Info($"Trying to delete image for project {projectClient.ProjectDetails?.Name}");

                var imageUploadInfo = _projectIdToImageUploadInfo[projectClient.ProjectDetails!.Id];

                lock (imageUploadInfo)
                {
                    // Each call releases one SVM before the check. With a count of 3, the third
                    // call brings it to 0, and that call deletes the image.
                    imageUploadInfo.ReleaseImageForOneSvm();
                    if (imageUploadInfo.GetUsedBySvmCount() <= 0 && !string.IsNullOrEmpty(imageUploadInfo.ImageUuid))
                    {
                        _logger.Info($"Starting deleting image with id {imageUploadInfo.ImageUuid} " +
                                     $"for project {projectClient.ProjectDetails?.Name}");
                        // Clean runs only after the delete succeeds. If DeleteImage throws, the id
                        // is kept.
                        projectClient.DeleteImage(imageUploadInfo.ImageUuid).GetResult();
                        imageUploadInfo.Clean();
                    }
                }
            }, _logger);
        }

        public void ForceDeleteAllImages_NoThrow(IComponentLogger logger)
        {
            // Unlike the other methods, this loop takes no lock on the entries.
            foreach (var uploadInfo in _projectIdToImageUploadInfo.Values)
            {
                try
                {
                    _logger.Info($"Force deleting image with id {uploadInfo.ImageUuid} " +
                                 $"for project {uploadInfo.ProjectClient?.ProjectDetails?.Name}");
                    if (!string.IsNullOrEmpty(uploadInfo.ImageUuid))
                    {
                        // When ProjectClient is null, nothing is deleted, but Clean still clears
                        // the record.
                        uploadInfo.ProjectClient?.DeleteImage(uploadInfo.ImageUuid).GetResult();
                        uploadInfo.Clean();
                    }
                }
                catch (Exception e)
                {
                    // Errors go to the logger passed in rather than to _logger. A failure for one
                    // project does not stop the loop over the remaining projects.
                    logger.Info($"Error while force deleting image: {e}");
                }
            }
        }

        /// <summary>
        /// This mutable per-project record is read and written under a lock on the instance itself
        /// in UploadImage and DeleteImage.
        /// </summary>
        public class ImageUploadInfo
        {
            private int _usedBySvmCount;

            public ImageUploadInfo(int svmCount)
            {
                _usedBySvmCount = svmCount;
            }

            public IProjectClient? ProjectClient { get; set; }

            public string? ImageUuid { get; set; }

            public Action<int>? ProgressChangedAction { get; set; }

            public Task? UploadImageTask { get; set; }

            public void ReleaseImageForOneSvm()
            {
                _usedBySvmCount--;
            }

            public int GetUsedBySvmCount()
            {
                return _usedBySvmCount;
            }

            /// <summary>
            /// Clean returns the record to its state before any upload, so a later UploadImage
            /// creates a new image. The SVM count is not reset.
            /// </summary>
            public void Clean()
            {
                ProjectClient = null;
                ImageUuid = null;
                ProgressChangedAction = null;
                UploadImageTask = null;
            }
        }
    }
}
