/*
 * Extends the shared scenario parameters with the SVM image information that a deployment
 * blueprint needs.
 */
using Daldario.Virtualization3.Interfaces.Models.Scenarios;

namespace Daldario.Virtualization3.Core.Tasks.Deploy
{
    public abstract class DeployBlueprintParametersBase : SvmScenarioParametersBase
    {
        public SvmScenarioImageInfo SvmImageInfo { get; set; }
    }
}
