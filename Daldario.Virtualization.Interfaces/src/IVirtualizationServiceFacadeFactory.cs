/*
 * Creates a virtualization service facade for a given infrastructure type and id, handing it
 * configuration data, an event aggregator, a certificate validator and a logger.
 */
using System;
using CertificateHelper.Interfaces;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;

namespace Daldario.Virtualization.Interfaces;

public interface IVirtualizationServiceFacadeFactory
{
    IVirtualizationServiceFacade CreateVirtualizationService(
        InfrastructureType infrastructureType,
        Guid infrastructureId,
        IConfigDataProvider configDataProvider,
        IEventAggregator eventAggregator,
        ICertificateValidator certificateValidator,
        IComponentLogger logger);
}
