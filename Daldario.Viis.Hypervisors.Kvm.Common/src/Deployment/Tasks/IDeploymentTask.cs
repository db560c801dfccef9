/*
 * Contract for a task that runs script TScript as a job and exposes the decompressed file path.
 */
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment.Tasks;

public interface IDeploymentTask
{
    UnixPath DecompressedFilePath { get; }

    TaskJob Run<TScript>(bool isLvmStorage) where TScript : IScriptDeclaration<string>;
}
