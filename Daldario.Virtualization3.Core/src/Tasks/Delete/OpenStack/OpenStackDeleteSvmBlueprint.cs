/*
 * Deletes one SVM on OpenStack by handing the base class's DeleteSvm a resolver that maps the
 * deployment target id to an OpenStack project. The resolver looks the id up in the infrastructure
 * inventory and accepts only a ProjectAdapter. Otherwise it fails the task with
 * DEPLOY_ProjectNotFound and records the id under "projectId".
 */
namespace Daldario.Virtualization3.Core.Tasks.Delete.OpenStack
{
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Daldario.VIIS.Logging.Filters.Attributes;
    using Daldario.Viis.Hypervisors.Core;
    using Daldario.Viis.Infrastructures.Model;
    using Daldario.Viis.Tasks.Interfaces;
    using Daldario.Viis.Tasks.Interfaces.Exceptions;
    using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
    using Daldario.Virtualization3.Interfaces;
    using Daldario.Virtualization3.Interfaces.Models;

    [SvmManagementLogTarget]
    public class OpenStackDeleteSvmBlueprint
        : DeleteSvmBlueprintBase<
            OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintParameters,
            bool,
            OpenStackDeleteSvmBlueprint.DeleteSvmBlueprintRollbackInfo>
    {
        protected override Task<bool> InvokeAsyncCore(
            TaskExecutionToken<DeleteSvmBlueprintParameters, DeleteSvmBlueprintRollbackInfo> executionToken)
        {
            // DeleteSvm supplies the infrastructure and target id; this lambda only turns them
            // into the project that owns the SVM.
            return DeleteSvm(
                executionToken,
                (infrastructure, targetId) =>
                {
                    // An unknown id and an id that resolves to a non-project inventory object fail
                    // in the same way.
                    if (!infrastructure.TryGetInventoryObject(targetId, out var targetInventoryObject)
                        || !(targetInventoryObject is ProjectAdapter targetProjectAdapter))
                    {
                        var deploymentTargetFailedException = new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_ProjectNotFound);
                        deploymentTargetFailedException.Data["projectId"] = targetId;

                        throw deploymentTargetFailedException;
                    }

                    // The adapter's Project, not the adapter itself, is handed back to DeleteSvm.
                    return targetProjectAdapter.Project;
                });
        }

        public class DeleteSvmBlueprintParameters : SvmScenarioParametersBase
        {
        }

        /// <summary>
        /// The XML type name fixes how the empty rollback info is serialized.
        /// </summary>
        [XmlType("deleteSvmRollbackInfo")]
        public class DeleteSvmBlueprintRollbackInfo
        {
        }
    }
}
