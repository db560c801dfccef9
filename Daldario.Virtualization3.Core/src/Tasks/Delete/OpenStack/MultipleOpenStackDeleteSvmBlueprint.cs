/*
 * Deletes several OpenStack SVMs by running one OpenStackDeleteSvmBlueprint per SVM through the
 * base class's CreateAndRunTaskForeachSvm, with a fresh parameters object for each child. The task
 * returns true when that completes without throwing, and rollback is a no-op. The nested types
 * reuse the XML name of the generic multiple-delete rollback info.
 */
namespace Daldario.Virtualization3.Core.Tasks.Delete.OpenStack
{
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Daldario.VIIS.Logging;
    using Daldario.VIIS.Logging.Filters.Attributes;
    using Daldario.Viis.Infrastructures.Interfaces;
    using Daldario.Viis.Tasks.Interfaces;

    [SvmManagementLogTarget]
    public class MultipleOpenStackDeleteSvmBlueprint : MultipleSvmScenarioBlueprintBase<
        MultipleOpenStackDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters,
        bool,
        MultipleOpenStackDeleteSvmBlueprint.MultipleDeleteSvmBlueprintRollbackInfo>
    {
        /// <summary>
        /// The infrastructure manager comes first in this constructor's parameter list but is
        /// passed second to the base, so callers binding arguments by position must follow this
        /// order.
        /// </summary>
        public MultipleOpenStackDeleteSvmBlueprint(
            IInfrastructuresManager infrastructuresManager,
            ITaskManager taskManager,
            IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        {
        }

        protected override async Task<bool> InvokeAsyncCore(
            TaskExecutionToken<MultipleDeleteSvmBlueprintParameters, MultipleDeleteSvmBlueprintRollbackInfo> executionToken)
        {
            // Each child task is the OpenStack-specific delete, so each SVM's target is resolved
            // as an OpenStack project.
            await CreateAndRunTaskForeachSvm<OpenStackDeleteSvmBlueprint, OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintParameters>(
                executionToken,
                () => new OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintParameters());

            return true;
        }

        /// <summary>
        /// No rollback is performed; nothing is recorded during execution.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(
            TaskRollbackToken<MultipleDeleteSvmBlueprintRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        public class MultipleDeleteSvmBlueprintParameters : MultipleSvmBlueprintParametersBase
        {
        }

        [XmlType("multipleDeleteSvmRollbackInfo")]
        public class MultipleDeleteSvmBlueprintRollbackInfo
        {
        }
    }
}
