/*
 * Deletes the one disk image attached to a Xen virtual machine as a deploy step. When Run is
 * called, it gets the machine from the supplied function, looks up its disk image reference over
 * the shared session, and starts a destroy task. The handler for that task is returned as the
 * step's job.
 */
using System;

using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Xen.Extensions;

using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    public class DeleteAssociatedVirtualDiskImageStep : IDeployStep
    {
        private readonly Session _activeSession;
        /// <summary>
        /// This is called only inside Run, so the machine is read at run time rather than at
        /// construction.
        /// </summary>
        private readonly Func<XenVirtualMachine> _getVirtualMachine;

        public DeleteAssociatedVirtualDiskImageStep(Func<XenVirtualMachine> getVirtualMachine, Session activeSession)
        {
            _activeSession = activeSession;
            _getVirtualMachine = getVirtualMachine;
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var virtualMachine = ThrowHelper.GetNotNull(_getVirtualMachine, "Virtual Disk Image reference is null");

            // Throws if the machine does not have exactly one attached disk image.
            XenRef<VDI> virtualDiskImageReference = virtualMachine.XenReference.GetAssociatedVirtualDiskImage(_activeSession);
            // The deletion runs as an asynchronous host task that the returned handler tracks.
            return new XenTaskHandler(VDI.async_destroy(_activeSession, virtualDiskImageReference), _activeSession);
        }

        public string Name => "Delete Xen Virtual Disk Image step";

        /// <summary>
        /// This is false, so a failed deletion is reported as an error rather than a warning.
        /// </summary>
        public bool TreatErrorAsWarning => false;
    }
}
