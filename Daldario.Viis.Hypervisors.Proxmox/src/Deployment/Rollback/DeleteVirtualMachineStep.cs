/*
 * Wraps the deletion of one Proxmox machine as a deploy step. The machine is fixed at
 * construction, and each Run starts a task job whose body calls Delete on it.
 */
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Proxmox;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment.Rollback
{
    /// <summary>
    /// Rollback step that removes the created virtual machine.
    /// </summary>
    public class DeleteVirtualMachineStep : IDeployStep
    {
        /// <summary>
        /// Yields the runtime class name, "DeleteVirtualMachineStep" for this type.
        /// </summary>
        public string Name => GetType().Name;

        private readonly ProxmoxVirtualMachine _virtualMachine;

         public DeleteVirtualMachineStep(ProxmoxVirtualMachine virtualMachine)
         {
             _virtualMachine = virtualMachine;
         }

        public IJob Run(SettingsManagement.ISettingsProvider settingsProvider)
        {
            // The body ignores both the progress and cancellation tokens, so once it starts, the
            // Delete call runs to its end.
            return TaskJob.StartNew("Delete Proxmox virtual machine", (progressToken, cancellationToken) =>
            {
                // No logger is passed to the job.
                _virtualMachine.Delete();
            }, null);
        }

        public bool TreatErrorAsWarning => false;
    }
}
