/*
 * Shared deletion flow for SVM tasks. DeleteSvm resolves the infrastructure from the task
 * parameters and lets the caller's delegate turn the deployment location into a hypervisor. It
 * then checks that the configured SVM id names a VM flagged as SVM, records that VM's name and IP
 * addresses in task data, and runs the hypervisor delete job while forwarding its progress to the
 * task. Infrastructure and diagnostics exceptions are rethrown as TaskFailedException with
 * matching error codes, and rollback is a no-op.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Tasks.Interfaces;
using Daldario.Viis.Tasks.Interfaces.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;

namespace Daldario.Virtualization3.Core.Tasks.Delete
{
    public abstract class DeleteSvmBlueprintBase<TParameter, TResult, TRollbackInfo> : TaskBlueprintBase<TParameter, TResult, TRollbackInfo>
        where TParameter : SvmScenarioParametersBase
    {
        /// <summary>
        /// Runs synchronously and returns an already completed task holding true, so failures
        /// surface as exceptions and never as false. The delegate runs before the VM lookup, so a
        /// missing host is reported ahead of a missing VM.
        /// </summary>
        protected Task<bool> DeleteSvm(TaskExecutionToken<TParameter, TRollbackInfo> executionToken, Func<IInfrastructure, string, IHypervisor> getDeploymentTarget)
        {
            try
            {
                executionToken.CancellationToken.ThrowIfCancellationRequested();

                IComponentLogger logger = executionToken.Parameter.Logger.CreateChildLogger(this.GetType(), executionToken.TaskInfo.Id);
                SvmConfig svmConfig = executionToken.Parameter.SvmConfig;

                // Blocks on the async infrastructure lookup. An unknown infrastructure id throws
                // InfrastructureNotFoundException, which the catch below maps to
                // DEPLOY_InfrastructureNotFound.
                IInfrastructure infrastructure = executionToken.Parameter.InfrastructurePool.GetInfrastructureAsync(svmConfig.DeploymentInfo.DeploymentTarget.InfrastructureId).GetAwaiter().GetResult();

                IHypervisor deploymentTarget = getDeploymentTarget(infrastructure, svmConfig.DeploymentInfo.DeploymentTarget.DeploymentLocation.Id);

                var vmId = svmConfig.DeploymentInfo.DeploymentTarget.SvmId;
                if (!infrastructure.TryGetInventoryObject(vmId, out var vmObject)
                    || vmObject is not VirtualMachineAdapter svmVm)
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VirtualMachineNotFound)
                    {
                        Data = { [ErrorResponse.ErrorParameterName.VmId] = vmId }
                    };
                }

                // Refuses to delete a VM that exists at the configured id but is not flagged as an
                // SVM.
                if (!svmVm.IsSvm)
                {
                    throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_VirtualMachineIsNotSvm)
                    {
                        Data = { [ErrorResponse.ErrorParameterName.VmId] = vmId }
                    };
                }

                // These run before deletion, while the adapter still describes a live VM.
                SvmScenariosHelper.UpdateSvmNameTaskData_NoThrow(executionToken, svmVm, logger);
                SvmScenariosHelper.UpdateSvmIpAddressesTaskData_NoThrow(executionToken, svmVm, logger);

                var progressToken = new ProgressToken();
                progressToken.ProgressChanged += (progress) => executionToken.Report(progress);

                logger.Trace($"Deleting svm with id: {svmConfig.DeploymentInfo.DeploymentTarget.SvmId}");
                // Each progress update from the delete job passes through progressToken to
                // executionToken.Report, and 500 is handed to SendProgressTo as given.
                // WaitCompletion blocks until the job ends, and ThrowIfFailed turns a failed job
                // into an exception.
                deploymentTarget.DeleteVirtualMachine(svmVm.VirtualMachine).SendProgressTo(progressToken, 500).WaitCompletion().ThrowIfFailed();
                logger.Trace($"Svm with id: {svmConfig.DeploymentInfo.DeploymentTarget.SvmId} successfully deleted");

                return Task.FromResult(true);
            }
            catch (InfrastructureNotFoundException ex)
            {
                throw new TaskFailedException(ErrorResponse.ErrorCode.DEPLOY_InfrastructureNotFound, ex);
            }
            catch (DiagnosticsException ex)
            {
                // ProblemCodeConverter translates the diagnostic problem into a task error code,
                // and the original exception is kept as the inner exception.
                throw new TaskFailedException(ProblemCodeConverter.ToErrorCode(ex.Problem), ex);
            }
        }

        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<TRollbackInfo> rollbackToken)
        {
            return Task.CompletedTask;
        }
    }
}
