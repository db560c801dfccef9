/*
 * Builds the per-infrastructure runtime objects from one set of shared dependencies. Each Create
 * call passes these dependencies, together with the given model and logger, to a new instance. The
 * returned object does not start on its own: the caller must call StartProcess to begin
 * connecting.
 */
using CertificateHelper.Interfaces;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models;

namespace Daldario.Virtualization.Core
{
    public class InfrastructureFactory : IInfrastructureFactory
    {
        private readonly IConfigDataProvider _configDataProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICertificateValidator _certificateValidator;
        private readonly IVirtualizationServiceFacadeFactory _virtualizationServiceFactory;

        public InfrastructureFactory(IConfigDataProvider configDataProvider,
                                     IEventAggregator eventAggregator,
                                     ICertificateValidator certificateValidator,
                                     IVirtualizationServiceFacadeFactory virtualizationServiceFactory)
        {
            // These are kept as given and shared by every instance this factory creates.
            _configDataProvider = configDataProvider;
            _eventAggregator = eventAggregator;
            _certificateValidator = certificateValidator;
            _virtualizationServiceFactory = virtualizationServiceFactory;
        }

        /// <summary>
        /// OpenStack platform types get their own subclass; every other type uses the generic
        /// ActiveInfrastructure.
        /// </summary>
        public IActiveInfrastructure Create(Infrastructure infrastructure, VIIS.Logging.IComponentLogger logger)
        {
            if (infrastructure.Type.IsOpenStackPlatform())
            {
                return new OpenStackActiveInfrastructure(infrastructure, _configDataProvider, _eventAggregator, _certificateValidator, _virtualizationServiceFactory, logger);
            }

            // The constructor clones the model and creates its own service facade through the
            // factory. Each call therefore gets an independent object that never changes the
            // caller's Infrastructure.
            return new ActiveInfrastructure(infrastructure, _configDataProvider, _eventAggregator,
                                            _certificateValidator, _virtualizationServiceFactory, logger);
        }
    }
}
