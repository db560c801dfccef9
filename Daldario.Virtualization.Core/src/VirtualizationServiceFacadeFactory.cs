/*
 * Creates the service facade for one virtualization platform, picked by infrastructure type
 * through a single switch. Every call builds a new instance, and only the OpenStack branches hand
 * the certificate validator and configuration provider on to the facade they create.
 */
using System;
using CertificateHelper.Interfaces;
using Configuration;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using Daldario.Virtualization.Huawei;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Libvirt;
using Daldario.Virtualization.Nutanix;
using Daldario.Virtualization.OpenStack;
using Daldario.Virtualization.Proxmox;
using Daldario.Virtualization.Virtuozzo;
using Daldario.Virtualization.VmWare;
using Daldario.Virtualization.Xen;
using OpenstackClient.Model;

namespace Daldario.Virtualization.Core
{
    public class VirtualizationServiceFacadeFactory : IVirtualizationServiceFacadeFactory
    {
        /// <summary>
        /// Callers get a fresh facade each time, so two calls for the same type never share state
        /// through this factory.
        /// </summary>
        public IVirtualizationServiceFacade CreateVirtualizationService(
            InfrastructureType infrastructureType,
            Guid infrastructureId,
            IConfigDataProvider configDataProvider,
            IEventAggregator eventAggregator,
            ICertificateValidator certificateValidator,
            IComponentLogger logger
        )
        {
            // Each infrastructure type maps to a single facade. Related types share one class: the
            // libvirt-based ALT and Astra, Xen and Numa vServer, and the Virtuozzo-based ones.
            switch (infrastructureType)
            {
                case InfrastructureType.ALTVirtualizationServer:
                case InfrastructureType.Libvirt:
                case InfrastructureType.AstraLinux:
                    return new LibvirtServiceFacade(logger);
                case InfrastructureType.Xen:
                case InfrastructureType.NumaVServer:
                    // The type is passed through here, so the one Xen facade class knows which of
                    // the two listed platforms it serves.
                    return new XenServiceFacade(infrastructureType, logger);
                case InfrastructureType.Proxmox:
                    return new ProxmoxServiceFacade(logger);
                case InfrastructureType.VmWare:
                    return new VmWareServiceFacade(logger);
                case InfrastructureType.Rosplatforma:
                case InfrastructureType.BasisVControl:
                    // As with Xen, the concrete type is passed on, letting one class cover
                    // Rosplatforma and BasisVControl.
                    return new VmsServiceFacade(infrastructureType, logger);
                case InfrastructureType.FusionCompute:
                    return new FusionComputeServiceFacade(logger);
                case InfrastructureType.NutanixPrism:
                    return new NutanixServiceFacade(logger);
                // The three OpenStack variants share one facade class and differ only by the
                // OpenStackPlatformType argument.
                case InfrastructureType.OpenStack:
                    return new OpenStackServiceFacade(OpenStackPlatformType.OpenStack, certificateValidator,
                        configDataProvider, logger);
                case InfrastructureType.TionixOpenStack:
                    return new OpenStackServiceFacade(OpenStackPlatformType.Tionix, certificateValidator,
                        configDataProvider, logger);
                case InfrastructureType.VkCloudOpenStack:
                    return new OpenStackServiceFacade(OpenStackPlatformType.VkCloudOpenStack, certificateValidator,
                        configDataProvider, logger);
                // Any type not listed above ends here with an exception instead of a null facade,
                // so callers never receive null.
                default:
                    throw new Exception("Unknown InfrastructureType");
            }
        }
    }
}
