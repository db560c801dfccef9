/*
 * Deletes a VMware virtual machine as a deployment step. The session and the machine come from
 * delegates read when Run is called, and the destroy request goes through a one-entry job queue
 * that follows the resulting vCenter task.
 */
using System;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using JetBrains.Annotations;

namespace Daldario.Viis.Hypervisors.VmWare.Deployment;

[UsedImplicitly]
public class DeleteVirtualMachineStep : IDeployStep
{
    private readonly Func<VCenterSession> _getVCenterSession;

    private readonly Func<VirtualMachine> _getVirtualMachine;

    private readonly IComponentLogger _logger;

    public DeleteVirtualMachineStep(
        Func<VCenterSession> getVCenterSession,
        Func<VirtualMachine> getVirtualMachine,
        IComponentLogger logger)
    {
        _getVCenterSession = getVCenterSession;
        _getVirtualMachine = getVirtualMachine;

        // ReSharper disable once VirtualMemberCallInConstructor
        _logger = logger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// Destroys the machine through a one-job queue; a failed destroy is not treated as a warning.
    /// </summary>
    public IJob Run(ISettingsProvider settingsProvider)
    {
        // Both delegates are invoked at Run time, not at construction, so they give whatever
        // session and machine exist when the step runs.
        var vCenterSession = _getVCenterSession.Invoke();

        _logger.Debug("Deleting VmWare virtual machine");

        // Resolved synchronously before the queue starts, so an exception from this delegate is
        // thrown from Run itself rather than failing the returned job.
        var virtualMachine = _getVirtualMachine.Invoke();

        // The destroy task is requested only when the queue runs its factory.
        return new JobQueueProcessor(
                new Func<IJob>[]
                {
                    () => VmWareTask.Create(
                        vCenterSession,
                        vCenterSession
                            .Service
                            .Destroy_TaskAsync(
                                virtualMachine.ManagedObjectReference)
                            .GetResult())
                }.ToReadOnlyCollection(),
                _logger)
            .Start();
    }

    /// <summary>
    /// A fixed display name for the step.
    /// </summary>
    public string Name => "Delete VmWare virtual machine";

    public bool TreatErrorAsWarning => false;
}
