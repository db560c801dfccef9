namespace Daldario.Viis.Infrastructures.Interfaces
{
    /// <summary>
    /// The register of infrastructures (033's InfrastructuresManager).
    /// </summary>
    public interface IInfrastructuresManager
    {
        IInfrastructureAdapter[] GetInfrastructures();
    }
}
