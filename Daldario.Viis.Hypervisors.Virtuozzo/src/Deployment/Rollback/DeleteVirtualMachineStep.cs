/*
 * Rollback step that deletes one given virtual machine: Run ignores the settings provider and
 * returns the job from the VM's Delete call, and errors are not flagged as warnings.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment.Rollback;

public class DeleteVirtualMachineStep : IDeployStep
{
    private readonly VmsVirtualMachine _vm;

    public DeleteVirtualMachineStep(VmsVirtualMachine vm)
    {
        _vm = vm;
    }

    public string Name => "DeleteVirtualMachineStep";

    public IJob Run(ISettingsProvider settingsProvider)
    {
        return _vm.Delete();
    }

    public bool TreatErrorAsWarning => false;
}
