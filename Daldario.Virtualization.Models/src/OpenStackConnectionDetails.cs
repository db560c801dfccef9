/*
 * Builds per-region OpenStack endpoint details from the client's connection status report. The
 * constructor groups service statuses by region and then by service type, turns each distinct
 * service address into an InfrastructureService with mapped status and error, and then lists for
 * each region the requested service types that had no status. Clone copies regions, endpoints and
 * addresses into new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Models.Extensions;
using Daldario.VIIS.Logging;

using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Virtualization.Models
{
    /// <summary>
    /// OpenStack specified connection details
    /// </summary>
    public class OpenStackConnectionDetails : ConnectionDetailsBase
    {
        /// <summary>
        /// An empty array keeps Regions non-null for instances built without a status report.
        /// </summary>
        public OpenStackConnectionDetails()
        {
            Regions = Array.Empty<OpenStackRegion>();
        }

        /// <summary>
        /// OpenStackConnectionDetails
        /// </summary>
        /// <param name="openStackConnectionStatus">openStackConnectionStatus</param>
        /// <param name="servicesToConnect">servicesToConnect</param>
        /// <param name="logger">logger</param>
        public OpenStackConnectionDetails(
            ConnectionStatusInfo openStackConnectionStatus,
            IEnumerable<ServiceType> servicesToConnect,
            IComponentLogger logger)
        {
            // A region appears only if at least one service status names it, so an empty report
            // yields no regions and no missing services; Id is the ToString text of the region
            // key.
            Regions = openStackConnectionStatus
                .ServicesConnectionStatuses
                .GroupBy(regionToServices => regionToServices.RegionId)
                .Select(regionToServices => new OpenStackRegion
                {
                    Id = regionToServices.Key.ToString(),
                    Endpoints = regionToServices
                        .GroupBy(serviceConnectionStatus => serviceConnectionStatus.ServiceType)
                        .ToDictionary(
                            typeToService => typeToService.Key,
                            typeToService => typeToService
                                .DistinctBy(serviceConnectionStatus => serviceConnectionStatus.ServiceAddress)
                                .SelectNonDefault(
                                    serviceConnectionStatus =>
                                    {
                                        // Host and port are joined as "host:port" and parsed
                                        // again, while the scheme is kept separately as Protocol;
                                        // entries sharing a ServiceAddress were already collapsed
                                        // by DistinctBy.
                                        var strServiceAddress =
                                            $"{serviceConnectionStatus.ServiceAddress.Host}:" +
                                            $"{serviceConnectionStatus.ServiceAddress.Port}";
                                        // A result other than default is treated as a parse
                                        // failure.
                                        if (ServiceAddress.TryCreate(
                                                strServiceAddress,
                                                out var serviceAddress) != default)
                                        {
                                            logger.Warn("Cannot parse service address: " + strServiceAddress);
                                            // Returns null for this entry, which goes to
                                            // SelectNonDefault instead of a service.
                                            return null;
                                        }

                                        return new InfrastructureService
                                        {
                                            Address = serviceAddress,
                                            Protocol = serviceConnectionStatus.ServiceAddress.Scheme,
                                            Version = serviceConnectionStatus.ApiVersion,
                                            ConnectionStatus = serviceConnectionStatus.ConnectionState.ToModel(),
                                            ConnectionError =
                                                serviceConnectionStatus.ConnectionStateReason.ToModel(),
                                        };
                                    })
                                .ToArray()),
                })
                .ToArray();

            // Endpoints was built above as a non-null dictionary, so every requested type without
            // a key counts as missing: requesting types A and B where only A has statuses lists B.
            foreach (var region in Regions)
            {
                region.MissingServices = servicesToConnect
                    .Where(serviceToConnect => !region.Endpoints.ContainsKey(serviceToConnect))
                    .ToArray();
            }
        }

        /// <summary>
        /// Returns the derived type through a covariant override; null Regions or Endpoints stay
        /// null, while each service and its Address are rebuilt.
        /// </summary>
        public override OpenStackConnectionDetails Clone()
        {
            return new OpenStackConnectionDetails
            {
                Regions = Regions?.Select(x => new OpenStackRegion
                {
                    Id = x.Id,
                    Endpoints = x.Endpoints?.ToDictionary(__ => __.Key, __ => __.Value.Select(service => new InfrastructureService
                    {
                        Address = service.Address.Clone(),
                        Protocol = service.Protocol,
                        Version = service.Version,
                        ConnectionError = service.ConnectionError,
                        ConnectionStatus = service.ConnectionStatus,
                    }).ToArray()),
                }).ToArray(),
            };
        }

        /// <summary>
        /// Set only by this class's constructors and Clone.
        /// </summary>
        public OpenStackRegion[] Regions { get; private set; }
    }
}
