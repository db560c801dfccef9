/*
 * Checks an SVM image by computing a checksum of each file listed in its manifest and comparing it
 * with the recorded hash. Progress across all files is reported as a single percentage, and
 * cancellation is checked during and after each calculation. The task returns true only when every
 * file matches. A missing image, a missing file or a hash mismatch becomes TaskFailedException
 * with its own error code.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Daldario.Viis.Hypervisors.ImageValidation.IntegrityValidation;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using ErrorCode = ErrorResponse.ErrorCode;

namespace Daldario.Virtualization3.Core.Tasks
{
    [SvmManagementLogTarget]
    public class ValidateSvmImageBlueprint :
        StagedTaskBlueprintBase<ValidateSvmImageBlueprint.ValidateSvmImageBlueprintParameters, bool>
    {
        private readonly ISvmImageManager _svmImageManager;

        public ValidateSvmImageBlueprint(
            ITaskStageBlueprintInstantiator stageBlueprintInstantiator,
            ISvmImageManager svmImageManager,
            IComponentLogger parentLogger) :
            base(stageBlueprintInstantiator, parentLogger.CreateChildLogger(typeof(ValidateSvmImageBlueprint)))
        {
            _svmImageManager = svmImageManager;
        }

        protected override Task<bool> InvokeAsyncCore(
            StagedTaskExecutionToken<ValidateSvmImageBlueprintParameters> executionToken)
        {
            try
            {
                var logger = executionToken.Parameter.Logger.CreateChildLogger(GetType(), executionToken.TaskInfo.Id);
                var svmImageId = executionToken.Parameter.SvmImageId;
                var svmImageInfo = _svmImageManager.GetSvmImageInfo(svmImageId);
                // A manifest with no files skips the loop and returns true, so this divisor is
                // never used when it is zero.
                var stepCount = (uint)svmImageInfo.ManifestInfo.ImageTypeToFileInfo.Count;
                var finishedStepCount = 0;
                foreach (var imageFileType in svmImageInfo.ManifestInfo.ImageTypeToFileInfo.Keys)
                {
                    logger.Trace($"Start validating image [{svmImageId}] with type {imageFileType}");
                    // The copy fixes the step count for this iteration, because the progress
                    // lambda may run while finishedStepCount is still changing.
                    var currentStepsFinished = finishedStepCount;
                    var svmImageFileInfo = svmImageInfo.ManifestInfo.ImageTypeToFileInfo[imageFileType];
                    try
                    {
                        // Progress adds the finished files to the current file's share. For
                        // example, with 2 files, 1 done and the current file at 50, the report is
                        // (100 + 50) / 2 = 75. Math.Min keeps the value at or below 100.
                        var checkSum = FileCheckSumCalculator.Calculate(svmImageFileInfo.SvmImageFilePath,
                            currentProgress => executionToken.Report((int)Math.Min(100, (100 * currentStepsFinished + currentProgress) / stepCount)),
                            () => executionToken.CancellationToken.IsCancellationRequested);
                        // If Calculate stopped early on cancellation, this throws before a partial
                        // checksum can be compared and reported as a hash mismatch.
                        executionToken.CancellationToken.ThrowIfCancellationRequested();
                        // A null or empty checksum fails even if the manifest hash is also empty.
                        if (string.IsNullOrEmpty(checkSum) || checkSum != svmImageFileInfo.Hash)
                        {
                            logger.Trace($"Image [{svmImageId}] with type {imageFileType} has invalid file hash");
                            throw new TaskFailedException(ErrorCode.DEPLOY_SvmImageInvalidFileHash);
                        }

                        finishedStepCount++;
                    }
                    catch (FileNotFoundException ex)
                    {
                        logger.Error(ex, "Image file not found");
                        throw new TaskFailedException(ErrorCode.DEPLOY_SvmImageFileNotFound, ex);
                    }
                    logger.Trace($"Image [{svmImageId}] with type {imageFileType} is valid");
                }

                // All the work runs synchronously, so the finished result is wrapped with
                // Task.FromResult.
                return Task.FromResult(true);
            }
            catch (SvmImageNotFoundException ex)
            {
                throw new TaskFailedException(ErrorCode.DEPLOY_SvmImageNotFound, ex);
            }
        }

        public class ValidateSvmImageBlueprintParameters
        {
            public string SvmImageId { get; set; }
            public IComponentLogger Logger { get; set; }
        }
    }
}
