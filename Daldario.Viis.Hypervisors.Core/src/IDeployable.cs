/*
 * Produces a deployment token that describes how deployment proceeds.
 */
namespace Daldario.Viis.Hypervisors.Core
{
    public interface IDeployable
    {
        IDeploymentToken CreateDeploymentToken();
    }
}
