/*
 * Base for deploy steps whose Run just calls the subclass's DoStep and whose Name is the concrete
 * class name.
 */
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Deployment
{
    public abstract class DeployStepBase : IDeployStep
    {
        protected DeployStepBase(IComponentLogger logger)
        {
            // GetType() returns the derived type even inside this constructor, so both the child
            // logger and Name reflect the concrete step.
            Logger = logger.CreateChildLogger(GetType(), Name);
        }

        public IJob Run(ISettingsProvider settingsProvider)
        {
            return DoStep(settingsProvider);
        }

        protected abstract IJob DoStep(ISettingsProvider settingsProvider);

        public string Name => GetType().Name;

        protected IComponentLogger Logger { get; }

        public bool TreatErrorAsWarning => false;
    }
}
