/*
 * Deploys several SVMs of one scenario by handing a parameter factory to the base class's
 * CreateAndRunTaskForeachSvm, which creates and runs DeploySvmBlueprint tasks. Each set of
 * parameters carries the scenario's image info. The result is always true once that call returns,
 * and this level has no rollback of its own.
 */
namespace Daldario.Virtualization3.Core.Tasks.Deploy
{
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Daldario.Viis.Infrastructures.Interfaces;
    using Daldario.Viis.Tasks.Interfaces;
    using Daldario.Virtualization3.Interfaces.Models.Image;
    using Daldario.VIIS.Logging;
    using Daldario.VIIS.Logging.Filters.Attributes;

    [SvmManagementLogTarget]
    public class MultipleDeploySvmBlueprint
        : MultipleSvmScenarioBlueprintBase<MultipleDeploySvmBlueprint.MultipleDeploySvmBlueprintParameters, bool, MultipleDeploySvmBlueprint.MultipleDeploySvmBlueprintRollbackInfo>
    {
        public MultipleDeploySvmBlueprint(IInfrastructuresManager infrastructuresManager, ITaskManager taskManager, IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        {
        }

        public class MultipleDeploySvmBlueprintParameters : MultipleSvmBlueprintParametersBase
        {
        }

        protected override async Task<bool> InvokeAsyncCore(TaskExecutionToken<MultipleDeploySvmBlueprintParameters, MultipleDeploySvmBlueprintRollbackInfo> executionToken)
        {
            // The factory builds a new parameter object on every call, so no two child tasks share
            // one instance.
            await CreateAndRunTaskForeachSvm<DeploySvmBlueprint, DeploySvmBlueprint.DeploySvmBlueprintParameters>(executionToken, () => new DeploySvmBlueprint.DeploySvmBlueprintParameters()
            {
                SvmImageInfo = executionToken.Parameter.SvmScenario.SvmImage
            });

            return true;
        }

        /// <summary>
        /// Nothing is undone at this level, and the rollback info holds no data.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<MultipleDeploySvmBlueprintRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        [XmlType("multipleDeploySvmRollbackInfo")]
        public class MultipleDeploySvmBlueprintRollbackInfo
        {
        }
    }
}
