/*
 * Named deployment step that runs against a settings provider and returns a job, with a flag to
 * treat errors as warnings.
 */
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IDeployStep
    {
        IJob Run(ISettingsProvider settingsProvider);

        string Name { get; }
        bool TreatErrorAsWarning { get; }
    }
}
