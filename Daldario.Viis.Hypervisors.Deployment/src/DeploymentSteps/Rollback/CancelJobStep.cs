using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.DeploymentSteps.Rollback
{
    /// <summary>
    /// Rollback deploy step for cancel job
    /// </summary>
    /// <remarks>
    /// Don't need to use creation step for this logic, just create rollback step via constructor
    /// </remarks>
    public class CancelJobStep : IDeployStep
    {
        private readonly IJob _job;

        /// <summary>
        /// Takes a job that already exists; this step only cancels it and never starts or awaits
        /// it.
        /// </summary>
        public CancelJobStep(IJob job)
        {
            _job = job;
        }

        public string Name => nameof(CancelJobStep);

        public bool TreatErrorAsWarning => false;

        public IJob Run(ISettingsProvider settingsProvider)
        {
            // The wrapping task finishes once Cancel returns, whether or not the cancelled job has
            // stopped yet.
            return TaskJob.StartNew(nameof(CancelJobStep),
                (ProgressToken token, JobCancellationToken cancellationToken) => { _job.Cancel(); });
        }
    }
}
