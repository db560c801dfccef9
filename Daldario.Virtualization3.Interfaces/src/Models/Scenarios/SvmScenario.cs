/*
 * Input to ISvmManager: one image, an SVM config for each SVM, and a parallel deployment count.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmScenario
{
    public int ParallelDeployments { get; set; }

    public SvmScenarioImageInfo SvmImage { get; set; }

    public SvmConfig[] SvmConfigs { get; set; }
}
