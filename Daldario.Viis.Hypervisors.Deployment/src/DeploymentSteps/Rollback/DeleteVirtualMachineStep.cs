using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback
{
    /// <summary>
    /// Rollback deploy step for delete VM
    /// </summary>
    /// <remarks>
    /// Don't need to use creation step for this logic, just create rollback step via constructor
    /// </remarks>
    public class DeleteVirtualMachineStep : IDeployStep
    {
        /// <summary>
        /// The host is held separately because deletion goes through the hypervisor, not through
        /// the machine itself.
        /// </summary>
        private readonly IHypervisor _parentHost;
        private readonly IVirtualMachine _vm;

        /// <summary>
        /// Both references are captured when the rollback step is built, so they must stay valid
        /// until rollback runs.
        /// </summary>
        public DeleteVirtualMachineStep(IHypervisor parentHost,
                                        IVirtualMachine vm)
        {
            _parentHost = parentHost;
            _vm = vm;
        }

        public string Name => nameof(DeleteVirtualMachineStep);

        public bool TreatErrorAsWarning => false;

        public IJob Run(ISettingsProvider settingsProvider)
        {
            // The hypervisor's job is returned as it is, so any failure shows up as this step's
            // error.
            return _parentHost.DeleteVirtualMachine(_vm);
        }
    }
}
