/*
 * Creates Infrastructure objects that share one certificate validator, SSH client factory and
 * configuration provider, while each gets its own InfrastructureInfo and parent logger.
 */
using CertificateHelper.Interfaces;
using Configuration;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core
{
    public class InfrastructureFactory : IInfrastructureFactory
    {
        private readonly ICertificateValidator _certificateValidator;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly ISshClientFactory _sshClientFactory;

        public InfrastructureFactory(ICertificateValidator certificateValidator, ISshClientFactory sshClientFactory, IConfigDataProvider configDataProvider)
        {
            _certificateValidator = certificateValidator;
            _configDataProvider = configDataProvider;
            _sshClientFactory = sshClientFactory;
        }

        /// <summary>
        /// Each call returns a new Infrastructure whose constructor resets the given
        /// InfrastructureInfo's ConnectionInfo to Disconnected.
        /// </summary>
        public IInfrastructure Create(InfrastructureInfo infrastructureInfo, IComponentLogger logger)
        {
            return new Infrastructure(infrastructureInfo, _certificateValidator, _sshClientFactory, _configDataProvider, logger);
        }
    }
}
