/*
 * Configures several SVMs in one task by having the base class create and run one
 * ConfigureSvmBlueprint subtask per SVM. For each subtask the base class gets a new, empty
 * ConfigureSvmBlueprintParameters from the factory lambda. The task returns true once that call
 * completes, and rollback does nothing.
 */
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Infrastructures.Interfaces;
using System;
using System.Threading.Tasks;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters;
using System.Xml.Serialization;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.Tasks.Configure
{
    [SvmManagementLogTarget]
    public class MultipleConfigureSvmBlueprint : MultipleSvmScenarioBlueprintBase<
        MultipleConfigureSvmBlueprint.MultipleConfigureSvmBlueprintParameters,
        bool,
        MultipleConfigureSvmBlueprint.MultipleConfigureSvmBlueprintRollbackInfo>
    {
        public MultipleConfigureSvmBlueprint(
            ITaskManager taskManager,
            IInfrastructuresManager infrastructuresManager,
            IComponentLogger parentLogger)
            : base(taskManager, infrastructuresManager, parentLogger)
        { }

        protected override async Task<bool> InvokeAsyncCore(
            TaskExecutionToken<MultipleConfigureSvmBlueprintParameters, MultipleConfigureSvmBlueprintRollbackInfo> executionToken)
        {
            // The lambda gives each SVM its own parameters object rather than one shared instance.
            await CreateAndRunTaskForeachSvm<ConfigureSvmBlueprint, ConfigureSvmBlueprint.ConfigureSvmBlueprintParameters>(
                executionToken,
                () => new ConfigureSvmBlueprint.ConfigureSvmBlueprintParameters());

            return true;
        }

        /// <summary>
        /// Nothing is rolled back at this level.
        /// </summary>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<MultipleConfigureSvmBlueprintRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds nothing; all parameters come from MultipleSvmBlueprintParametersBase.
        /// </summary>
        public class MultipleConfigureSvmBlueprintParameters : MultipleSvmBlueprintParametersBase
        {
        }

        /// <summary>
        /// Empty because there is nothing to roll back; the XmlType attribute fixes its serialized
        /// name.
        /// </summary>
        [XmlType("multipleConfigureSvmRollbackInfo")]
        public class MultipleConfigureSvmBlueprintRollbackInfo
        {
        }
    }
}
