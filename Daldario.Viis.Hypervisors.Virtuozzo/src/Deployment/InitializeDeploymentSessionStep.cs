/*
 * Prepares SSH access to the VMS host for later deployment steps. The first job generates a new
 * key pair and registers its public key for the host through the VMS API, storing the returned key
 * info in PublicKeyInfo. The second job opens a VmsDeploymentSession to the host with the matching
 * private key and stores it in DeploymentSession. The two factories share the local sshKeyPair, so
 * the session job depends on the key job having run first.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Virtuozzo.Extensions;
using Daldario.Viis.Hypervisors.Virtuozzo.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Deployment
{
    public class InitializeDeploymentSessionStep : IDeployStep
    {
        private readonly IComponentLogger _logger;
        private readonly VmsApiClient _vmsClient;
        private readonly VmsHost _host;
        private readonly ISshClientFactory _sshClientFactory;
        public bool TreatErrorAsWarning => false;

        public InitializeDeploymentSessionStep(
            VmsApiClient vmsClient,
            ISshClientFactory sshClientFactory,
            VmsHost host,
            IComponentLogger parentComponentLogger)
        {
            _vmsClient = vmsClient;
            _host = host;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public string Name => "InitializeDeploymentSessionStep";

        /// <summary>
        /// Null until the second job has run.
        /// </summary>
        public VmsDeploymentSession? DeploymentSession { get; private set; }

        /// <summary>
        /// Unlike DeploymentSession, this has a public setter, so code outside the step can replace
        /// it.
        /// </summary>
        public PublicKeyInfoDto? PublicKeyInfo { get; set; }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            SshKeyPair? sshKeyPair = null;
            return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () =>
                {
                    // A new key pair is generated each time this job runs.
                    sshKeyPair = SshKeyPairGenerator.GenerateNew();
                    var outcome = _vmsClient.AddSshPublicKeyAsync(_host.Id, sshKeyPair.PublicKey, 1800).GetResult();
                    PublicKeyInfo = outcome.Result;
                    return outcome.AsJob(_vmsClient);
                },
                () => TaskJob.StartNew("Initialize the deployment session", ((progressToken, cancellationToken) =>
                {
                    // The null-forgiving operator relies on the first job having set sshKeyPair.
                    DeploymentSession = VmsDeploymentSession.Initialize(_sshClientFactory, _host.Address, sshKeyPair!.PrivateKey, _logger);
                }), _logger)
            }, _logger);
        }
    }
}
