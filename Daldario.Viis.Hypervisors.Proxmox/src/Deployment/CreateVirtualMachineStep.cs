/*
 * Creates the secure virtual machine as a deployment job. When the job runs it gets an API client,
 * reads the general SVM settings, asks the client to create the machine and wraps the returned id
 * in a ProxmoxVirtualMachine exposed through SecureVirtualMachine. Before any network is attached,
 * it passes a DeleteVirtualMachineStep for that machine to the rollback callback, so a later
 * failure still leaves a way to remove the machine. SecureVirtualMachine stays null until the job
 * body has reached that point.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.Proxmox.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Proxmox.Deployment
{
    /// <summary>
    /// The implementation of the deployment step to create virtual machine.
    /// </summary>
    public class CreateVirtualMachineStep : IDeployStep
    {
        private readonly Func<IProxmoxApiClient> _getProxmoxClient;
        /// <summary>
        /// Called once per run with the delete step for the newly created machine; where rollback
        /// steps are stored is up to the delegate supplied by the caller.
        /// </summary>
        private readonly Action<DeleteVirtualMachineStep> _registerRollbackStep;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// <see cref="CreateVirtualMachineStep"/> constructor.
        /// </summary>
        /// <param name="getProxmoxClient">The method of getting virtual infrastructure client.</param>
        /// <param name="registerRollbackStep">The method for registering <see cref="DeleteVirtualMachineStep"/> rollback step.</param>
        /// <param name="parentComponentLogger">The logger.</param>
        public CreateVirtualMachineStep(
            Func<IProxmoxApiClient> getProxmoxClient,
            Action<DeleteVirtualMachineStep> registerRollbackStep,
            IComponentLogger parentComponentLogger
        )
        {
            _getProxmoxClient = getProxmoxClient;
            _registerRollbackStep = registerRollbackStep;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// The virtual machine.
        /// </summary>
        public ProxmoxVirtualMachine SecureVirtualMachine { get; private set; }

        /// <inheritdoc />
        public string Name => GetType().Name;

        /// <inheritdoc />
        public IJob Run(ISettingsProvider settingsProvider)
        {
            return TaskJob.StartNew(
                "Proxmox virtual machine creation",
                (progressToken, cancellationToken) =>
                {
                    // The client is fetched when the job runs, not in the constructor, so each run
                    // uses whatever the factory returns at that moment.
                    var proxmoxApi = _getProxmoxClient.Invoke();
                    
                    var svmGeneralSettings = settingsProvider.GetSettings<SvmGeneralSettings>();
                    // Returns the id as text once the hypervisor's creation task has finished with
                    // OK, or throws if it did not.
                    var newVirtualMachineId = proxmoxApi.CreateVirtualMachine(svmGeneralSettings);

                    SecureVirtualMachine = new ProxmoxVirtualMachine(
                        newVirtualMachineId,
                        svmGeneralSettings.Name,
                        proxmoxApi,
                        _logger
                    );

                    // Registered before networks are added, so if attaching a network throws, the
                    // machine already exists and this step can delete it.
                    _registerRollbackStep(new DeleteVirtualMachineStep(SecureVirtualMachine));

                    // Networks are attached one by one through the machine wrapper, which uses the
                    // same client and logger given above.
                    svmGeneralSettings.SvmNetworks.ForEach(
                        virtualNetwork => SecureVirtualMachine.AddNetwork(virtualNetwork)
                    );
                },
                _logger
            );
        }

        /// <inheritdoc />
        public bool TreatErrorAsWarning => false;
    }
}
