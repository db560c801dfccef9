namespace Daldario.Viis.Hypervisors.Core
{
    /// <summary>
    /// A named server on which SVMs can be deployed.
    /// </summary>
    public interface IDeployableServer : IIdentifiedEntity, INamedEntity, IDeployable
    {
    }
}
