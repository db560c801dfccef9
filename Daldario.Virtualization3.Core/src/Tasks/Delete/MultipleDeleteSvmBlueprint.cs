/*
 * Deletes several SVMs at once by running one DeleteSvmBlueprint task per SVM through the base
 * class's CreateAndRunTaskForeachSvm. Each child task receives a fresh parameters object from a
 * factory. The result is true once all of that work finishes without throwing, and rollback does
 * nothing.
 */
namespace Daldario.Virtualization3.Core.Tasks.Delete
{
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Daldario.VIIS.Logging;
    using Daldario.VIIS.Logging.Filters.Attributes;
    using Daldario.Viis.Infrastructures.Interfaces;
    using Daldario.Viis.Tasks.Interfaces;

    [SvmManagementLogTarget]
    public class MultipleDeleteSvmBlueprint : MultipleSvmScenarioBlueprintBase<
        MultipleDeleteSvmBlueprint.MultipleDeleteSvmBlueprintParameters,
        bool,
        MultipleDeleteSvmBlueprint.MultipleDeleteSvmBlueprintRollbackInfo>
    {
        public MultipleDeleteSvmBlueprint(
            ITaskManager taskManager,
            IInfrastructuresManager infrastructuresManager,
            IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        {
        }

        protected override async Task<bool> InvokeAsyncCore(
            TaskExecutionToken<MultipleDeleteSvmBlueprintParameters, MultipleDeleteSvmBlueprintRollbackInfo> executionToken)
        {
            // The factory lambda creates a new parameters instance on each call, so child tasks
            // never share a parameters object. An exception from this await propagates, so true is
            // returned only on completion.
            await CreateAndRunTaskForeachSvm<DeleteSvmBlueprint, DeleteSvmBlueprint.DeleteSvmBlueprintParameters>(
                executionToken,
                () => new DeleteSvmBlueprint.DeleteSvmBlueprintParameters());

            return true;
        }

        /// <summary>
        /// Rollback completes at once; the rollback info type holds no data to undo.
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
