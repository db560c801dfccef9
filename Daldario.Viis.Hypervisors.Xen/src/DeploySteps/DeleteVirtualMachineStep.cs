/*
 * Deletes the machine record on the Xen host as an asynchronous host task and returns that task as
 * the step's job. The machine is resolved only when Run is called, through the supplied function,
 * so the step can be built before the machine it targets exists.
 */
using System;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    /// <summary>
    /// Removes the machine record; its disk images are removed by their own step before.
    /// </summary>
    public class DeleteVirtualMachineStep : IDeployStep
    {
        private readonly Func<XenVirtualMachine> _getVirtualMachine;
        private readonly Session _activeSession;

        public DeleteVirtualMachineStep(Func<XenVirtualMachine> getVirtualMachine, Session activeSession)
        {
            _getVirtualMachine = getVirtualMachine;
            _activeSession = activeSession;
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var virtualMachine = ThrowHelper.GetNotNull(_getVirtualMachine, "Virtual machine reference is null");
            // async_destroy returns a task reference at once; the XenTaskHandler asks the host on
            // every read, so the job ends only when the host's task does, and a host failure shows
            // up as a XenTaskException through the job's Exception.
            return new XenTaskHandler(XenAPI.VM.async_destroy(_activeSession, virtualMachine.XenReference), _activeSession);
        }

        public string Name => "Delete Xen virtual machine step";

        public bool TreatErrorAsWarning => false;
    }
}
