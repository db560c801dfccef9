/*
 * Hands out an IInfrastructure by ID asynchronously.
 */
using Daldario.Virtualization3.Interfaces.Models;

using System.Threading.Tasks;

namespace Daldario.Virtualization3.Interfaces;

public interface IInfrastructureDeploymentPool
{
    Task<IInfrastructure> GetInfrastructureAsync(string id);
}
