using System;
using System.Linq;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    /// <summary>
    /// Gives the uploaded machine one adapter on each network of the deployment settings, in their
    /// order, in place of the adapters the image came with.
    /// </summary>
    public class SetSvmNetworkStep : IDeployStep
    {
        private readonly Func<XenVirtualMachine> _getSvm;
        private readonly IComponentLogger _logger;

        public SetSvmNetworkStep(Func<XenVirtualMachine> getSvm, IComponentLogger parentComponentLogger)
        {
            _getSvm = getSvm;
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            var networks = settingsProvider.GetSettings<SvmGeneralSettings>().SvmNetworks;
            _logger.Debug($"Attaching the SVM to networks: {string.Join(", ", networks.Select(network => network.Name))}");
            return _getSvm().NetworkAdaptersManager.SetAdapters(networks.Select(network => new NetworkAdapter(network)).ToList());
        }

        public string Name => "Set SVM networks";

        public bool TreatErrorAsWarning => false;
    }
}
