/*
 * Deploys several SVMs of a scenario to OpenStack. First it counts how many SVM configs target
 * each deployment location. It then builds one upload manager from those counts and passes it to
 * every OpenStackDeploySvmBlueprint child task started through CreateAndRunTaskForeachSvm. Once
 * the children have run, all images held by that manager are force-deleted. Rollback at this level
 * does nothing.
 */
namespace Daldario.Virtualization3.Core.Tasks.Deploy.OpenStack
{
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Daldario.Viis.Hypervisors.OpenStack.Deployment;
    using Daldario.Viis.Infrastructures.Interfaces;
    using Daldario.Viis.Tasks.Interfaces;
    using Daldario.Viis.Tasks.Interfaces.Exceptions;
    using Daldario.Virtualization3.Interfaces.Models.Scenarios;
    using Daldario.VIIS.Logging;
    using Daldario.VIIS.Logging.Filters.Attributes;
    using System.Collections.Generic;

    [SvmManagementLogTarget]
    public class MultipleOpenStackDeploySvmBlueprint : MultipleSvmScenarioBlueprintBase<
        MultipleOpenStackDeploySvmBlueprint.MultipleOpenStackDeploySvmBlueprintParameters,
        bool,
        MultipleOpenStackDeploySvmBlueprint.MultipleOpenStackDeploySvmBlueprintRollbackInfo>
    {
        public MultipleOpenStackDeploySvmBlueprint(IInfrastructuresManager infrastructuresManager, ITaskManager taskManager, IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        {
        }

        public class MultipleOpenStackDeploySvmBlueprintParameters : MultipleSvmBlueprintParametersBase
        {
        }

        protected override async Task<bool> InvokeAsyncCore(TaskExecutionToken<
            MultipleOpenStackDeploySvmBlueprintParameters,
            MultipleOpenStackDeploySvmBlueprintRollbackInfo> executionToken)
        {
            SvmScenario svmScenario = executionToken.Parameter.SvmScenario;

            // A child logger keyed by this task's id, used by the upload manager and the final
            // image cleanup.
            IComponentLogger logger = _logger.ParentComponentLogger()
                .CreateChildLogger(GetType(), executionToken.TaskInfo.Id);
            // Counts configs per deployment location id. For example, configs at locations A, A
            // and B give {A: 2, B: 1}. Grouping first keeps the dictionary keys unique.
            Dictionary<string, int> imageBelongsPerProject = svmScenario.SvmConfigs
                .GroupBy(x => x.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id)
                .ToDictionary(x => x.Key, x => x.Count());
            // One manager instance is shared by all child tasks through the factory below.
            OpenStackImageUploadManager imageUploadManager =
                new OpenStackImageUploadManager(imageBelongsPerProject, logger);

            await CreateAndRunTaskForeachSvm<
                OpenStackDeploySvmBlueprint,
                OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintParameters>(
                executionToken,
                () => new OpenStackDeploySvmBlueprint.OpenStackDeploySvmBlueprintParameters()
                {
                    SvmImageInfo = svmScenario.SvmImage,
                    ImageUploadManager = imageUploadManager
                });

            // Reached only when the await returns without throwing. It then deletes the images
            // held by the upload manager.
            imageUploadManager.ForceDeleteAllImages_NoThrow(logger);

            return true;
        }

        protected override Task PerformRollbackAsyncCore(
            TaskRollbackToken<MultipleOpenStackDeploySvmBlueprintRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses the same XML type name as the rollback info of MultipleDeploySvmBlueprint.
        /// </summary>
        [XmlType("multipleDeploySvmRollbackInfo")]
        public class MultipleOpenStackDeploySvmBlueprintRollbackInfo
        {
        }
    }
}
