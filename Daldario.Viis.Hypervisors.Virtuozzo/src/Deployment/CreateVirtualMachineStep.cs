/*
 * Creates the SVM on the VMS host through the API and publishes a VmsVirtualMachine wrapper for
 * later steps. Two job factories share the local vmInfo: the first calls CreateVmAsync with the
 * host id and SVM general settings and stores the returned info, and the second wraps it and
 * registers a delete-VM rollback step through the supplied delegate.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    /// <summary>
    /// Create VM on VMS platform featuring:
    /// - create Virtual Machine VmsVirtualMachine instance
    /// </summary>
    public class CreateVirtualMachineStep : IDeployStep
    {
        private readonly IComponentLogger _logger;
        private readonly VmsApiClient _vmsClient;
        private readonly Action<IDeployStep> _registerRollbackStep;
        private readonly VmsHost _host;

        public CreateVirtualMachineStep(VmsApiClient vmsClient, Action<IDeployStep> registerRollbackStep, VmsHost host, IComponentLogger parentComponentLogger) 
        {
            _vmsClient = vmsClient;
            _registerRollbackStep = registerRollbackStep;
            _host = host;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }
        
        public string Name => "CreateVirtualMachineStep";

        /// <summary>
        /// Stays null until the second job has run; later steps that take a VM delegate can read it
        /// from here.
        /// </summary>
        public VmsVirtualMachine? ResultingVm { get; private set; }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var svmGeneralSettings = settingsProvider.GetSettings<Daldario.Viis.Hypervisors.Deployment.Settings.SvmGeneralSettings>();
            VmInfoDto? vmInfo = null;
            return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () =>
                {
                    var createVmResult = _vmsClient.CreateVmAsync(_host.Id, svmGeneralSettings).GetResult();
                    vmInfo = createVmResult.Result;
                    return createVmResult.AsJob(_vmsClient);
                },
                () =>
                {
                    return TaskJob.StartNew(nameof(CreateVirtualMachineStep),
                        (token, cancellationToken) =>
                        {
                            // Uses the vmInfo stored by the first job, so this job depends on the
                            // creation job having run first.
                            ResultingVm = new VmsVirtualMachine(_vmsClient, _host, vmInfo, _logger);
                            // The rollback is registered only after the wrapper exists, so if VM
                            // creation itself fails, no delete step is registered.
                            _registerRollbackStep.Invoke(new Rollback.DeleteVirtualMachineStep(ResultingVm));
                        },
                        _logger);
                }
            }, _logger, false, Name);
        }

        public bool TreatErrorAsWarning => false;
    }
}
