using Daldario.Viis.Hypervisors.Core;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment;

/// <summary>
/// Represents the abstract base for steps that are aimed to create virtual machine.
/// </summary>
public abstract class VirtualMachineStepBase : DeployStepBase
{
    private readonly Func<IVirtualMachine?> _getVirtualMachine;

    protected VirtualMachineStepBase(Func<IVirtualMachine?> getVirtualMachine, IComponentLogger logger) : base(logger)
    {
        _getVirtualMachine = getVirtualMachine;
    }

    /// <summary>
    /// Gets a reference to the virtual machine proxy instance.
    /// </summary>
    protected IVirtualMachine VirtualMachine
    {
        // Fetched again on each access, so a machine replaced or removed between calls is seen
        // here.
        get
        {
            // ReSharper disable once InconsistentlySynchronizedField
            var vm = _getVirtualMachine();

            if (vm != null)
            {
                return vm;
            }

            Logger.Error("Can't retrieve virtual machine.");
            // A missing machine is logged before the exception, so the step failure shows up in
            // the component log.
            throw new NullReferenceException("Can't retrieve virtual machine.");
        }
    }
}
