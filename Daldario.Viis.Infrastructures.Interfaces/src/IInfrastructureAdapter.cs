using Daldario.Virtualization.Interfaces;

namespace Daldario.Viis.Infrastructures.Interfaces
{
    /// <summary>
    /// One registered infrastructure (033's InfrastructureAdapter) with its balancing-side connection.
    /// </summary>
    public interface IInfrastructureAdapter
    {
        IActiveInfrastructure InfrastructureForBalancing { get; }
    }
}
