/*
 * Builds an active infrastructure from an infrastructure model and a component logger.
 */
using Daldario.Virtualization.Models;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization.Interfaces;

public interface IInfrastructureFactory
{
    IActiveInfrastructure Create(Infrastructure infrastructure, IComponentLogger logger);
}
