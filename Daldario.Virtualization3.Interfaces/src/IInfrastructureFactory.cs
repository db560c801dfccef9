/*
 * Creates an IInfrastructure from its description and a logger.
 */
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;

using Daldario.VIIS.Logging;
namespace Daldario.Virtualization3.Interfaces;

public interface IInfrastructureFactory
{
    IInfrastructure Create(InfrastructureInfo infrastructure, IComponentLogger logger);
}
