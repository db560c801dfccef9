/*
 * Runs the OpenStack variant of SVM configuration across several SVMs: the base class creates and
 * runs one OpenStackConfigureSvmBlueprint subtask per SVM. Each subtask gets new, empty parameters
 * from the factory lambda. The result is true once that call completes, and rollback does nothing.
 */
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Infrastructures.Interfaces;
using System;
using System.Threading.Tasks;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters;
using System.Xml.Serialization;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.Tasks.Configure.OpenStack
{
    [SvmManagementLogTarget]
    public class MultipleOpenStackConfigureSvmBlueprint : MultipleSvmScenarioBlueprintBase<
        MultipleOpenStackConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters,
        bool,
        MultipleOpenStackConfigureSvmBlueprint.MultipleConfigureSvmBlueprintRollbackInfo>
    {
        /// <summary>
        /// The constructor takes the infrastructures manager first but passes the arguments to the
        /// base in the base's order.
        /// </summary>
        public MultipleOpenStackConfigureSvmBlueprint(
            IInfrastructuresManager infrastructuresManager,
            ITaskManager taskManager,
            IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        { }

        protected override async Task<bool> InvokeAsyncCore(
            TaskExecutionToken<MultipleConfigureSvmBlueprintParameters, MultipleConfigureSvmBlueprintRollbackInfo> executionToken)
        {
            // A new OpenStackConfigureSvmBlueprint parameters object is built for each SVM, so
            // subtasks do not share one instance.
            await CreateAndRunTaskForeachSvm<OpenStackConfigureSvmBlueprint, OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintParameters>(
                executionToken,
                () => new OpenStackConfigureSvmBlueprint.ConfigureSvmBlueprintParameters());

            return true;
        }

        /// <summary>
        /// No rollback is done at this level.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<MultipleConfigureSvmBlueprintRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Empty; all parameters are inherited from MultipleSvmBlueprintParametersBase.
        /// </summary>
        public class MultipleConfigureSvmBlueprintParameters : MultipleSvmBlueprintParametersBase
        {
        }

        /// <summary>
        /// Holds no data; the XmlType attribute sets its serialized name.
        /// </summary>
        [XmlType("multipleConfigureSvmRollbackInfo")]
        public class MultipleConfigureSvmBlueprintRollbackInfo
        {
        }
    }
}
