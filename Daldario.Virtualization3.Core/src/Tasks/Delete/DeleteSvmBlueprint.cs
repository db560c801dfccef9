/*
 * Deletes an SVM deployed on a host. The shared base class does the validation and the deletion.
 * This class only supplies how to turn the deployment location id into a hypervisor: it looks the
 * id up in the infrastructure inventory and requires a host adapter. The nested parameter and
 * rollback-info types add no members, and the rollback info carries an XML type name.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Interfaces;
using System.Xml.Serialization;

namespace Daldario.Virtualization3.Core.Tasks.Delete
{
    [SvmManagementLogTarget]
    public class DeleteSvmBlueprint : DeleteSvmBlueprintBase<
        DeleteSvmBlueprint.DeleteSvmBlueprintParameters,
        bool,
        DeleteSvmBlueprint.DeleteSvmBlueprintRollbackInfo>
    {
        protected override Task<bool> InvokeAsyncCore(TaskExecutionToken<DeleteSvmBlueprintParameters, DeleteSvmBlueprintRollbackInfo> executionToken)
        {
            return DeleteSvm(executionToken, (infrastructure, targetId) =>
            {
                // The lookup fails both when the id is unknown and when it names something other
                // than a host. Either way the task fails with the host id attached to the error
                // data.
                if (!infrastructure.TryGetInventoryObject(targetId, out var hostObject)
                 || hostObject is not HostAdapter hostAdapter)
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_HostNotFound)
                    {
                        Data = { [ErrorResponse.ErrorParameterName.HostId] = targetId }
                    };
                }

                return hostAdapter.Hypervisor;
            });
        }
        public class DeleteSvmBlueprintParameters : SvmScenarioParametersBase
        {
        }

        [XmlType(TypeName = "deleteSvmRollbackInfo")]
        public class DeleteSvmBlueprintRollbackInfo
        {
        }
    }
}
