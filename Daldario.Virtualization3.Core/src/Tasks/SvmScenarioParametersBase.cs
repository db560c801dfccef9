/*
 * Base for task parameter types handling one SVM config, carrying a logger, an infrastructure pool
 * and the config.
 */
using Daldario.VIIS.Logging;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Scenarios;

namespace Daldario.Virtualization3.Core.Tasks;

public abstract class SvmScenarioParametersBase
{
    public IComponentLogger Logger { get; set; }

    public IInfrastructureDeploymentPool InfrastructurePool { get; set; }

    public SvmConfig SvmConfig { get; set; }
}
