/*
 * Initializable service whose deploy, configure and delete operations each take an SvmScenario and
 * return a TaskInfo for the started task.
 */
using Common;

using Daldario.Virtualization3.Interfaces.Models.Scenarios;
using Daldario.Viis.Tasks.Interfaces;

namespace Daldario.Virtualization3.Interfaces;

public interface ISvmManager : IInitializableService
{
    TaskInfo DeploySvm(SvmScenario svmDeployScenario);

    TaskInfo ConfigureSvm(SvmScenario svmConfigureScenario);

    TaskInfo DeleteSvm(SvmScenario svmDeleteScenario);
}
