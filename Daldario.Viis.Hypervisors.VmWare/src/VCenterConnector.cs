/*
 * Opens a vCenter connection and decides whether the result is a single session or a linked-mode
 * root. Connect logs in through VimServiceConnectorAdapter and asks the lookup service for the
 * endpoints linked to this vCenter's instance UUID. It then builds one unconnected VCenterSession
 * per linked address, plus one for the configured address, added last. One session is returned as
 * is; more are wrapped in VCenterLinkedModeSession, whose ManagedHosts lists them.
 */
using Configuration;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector;
using VmWareConnector.Model;
using VmWareConnector.Service;

namespace Daldario.Viis.Hypervisors.VmWare
{
    public static class VCenterConnector
    {
        public static IVirtualInfrastructureEx Connect(
            VirtualInfrastructureConnectionSettings connectionSettings,
            ISshClientFactory sshClientFactory,
            IConfigDataProvider configDataProvider,
            IRemotePortChecker remotePortChecker,
            IComponentLogger parentComponentLogger)
        {
            var logger = parentComponentLogger.CreateChildLogger(typeof(VCenterConnector));
            VimServiceConnectorAdapter.ConnectAuthorized(connectionSettings, logger, out var vimService, out var serviceContent);

            ServiceAddress[] linkedVCenterAddresses;
            // GetLinkedVCenterAddresses is an iterator, so its body, lookup calls included, runs
            // inside ToArray here. Any failure on the way is caught below and leaves only the
            // configured address.
            try
            {
                linkedVCenterAddresses = GetLinkedVCenterAddresses(vimService, serviceContent, remotePortChecker, logger)
                    .Select(x => x.AsServiceAddress())
                    .ToArray();
            }
            catch (Exception ex)
            {
                logger.Warn("Can't retrieve the list of linked VCenters, exception: " + ex);
                linkedVCenterAddresses = Array.Empty<ServiceAddress>();
            }

            VCenterSession[] chosenSessions = linkedVCenterAddresses
                .Append(connectionSettings.Address)
                .Select(address => new VCenterSession(connectionSettings.CopyWith(address), sshClientFactory, configDataProvider, logger))
                .ToArray();

            // For example, a failed lookup or no linked endpoints leaves one session; two parsed
            // linked endpoints give three sessions and a linked-mode root.
            if (chosenSessions.Length == 1)
            {
                logger.Debug($"Connecting to a standalone VCenter with address '{connectionSettings.Address}'.");
                return chosenSessions.Single();
            }

            return new VCenterLinkedModeSession(connectionSettings.Address.AsString, chosenSessions);
        }

        private static IEnumerable<ExplicitServiceAddress> GetLinkedVCenterAddresses(VimPortType vimService, ServiceContent serviceContent, IRemotePortChecker remotePortChecker, IComponentLogger logger)
        {
            // The connected vCenter's instance UUID is read from the ServiceInstance object's
            // content and used to ask the lookup service for its linked endpoints; the lookup
            // client is disposed when enumeration ends or is abandoned.
            var serviceInstanceReference = new ManagedObjectReference
            {
                type = "ServiceInstance",
                Value = "ServiceInstance"
            };
            var serviceInstanceConfigProperty = "content.about.instanceUuid";
            
            using LookupServiceClient lookupClient = vimService.CreateLookupClient(serviceInstanceReference, serviceInstanceConfigProperty);

            var serviceInstanceUuid =
                vimService.GetProperty(serviceInstanceReference, serviceInstanceConfigProperty) as string;

            foreach (var endpoint in lookupClient.GetLinkedEndpoints(serviceInstanceUuid).Select(x => x.url))
            {
                // Endpoints that fail any parse step are logged and skipped rather than ending the
                // enumeration; a URL without an explicit port gets its scheme's default port from
                // Uri.
                if (Uri.TryCreate(endpoint, UriKind.Absolute, out Uri result)
                    && HostAddress.TryCreate(result.Host, out HostAddress address)
                    && ServicePort.TryCreate(result.Port, out ServicePort port))
                {
                    yield return new ExplicitServiceAddress(address, port);
                }
                else
                {
                    logger.Warn("Failed to parse endpoint address " + endpoint);
                }
            }
        }
    }

    /// <summary>
    /// Root object over linked vCenter sessions that exposes them as ManagedHosts; it cannot
    /// reconnect, and its connection state is only a flag.
    /// </summary>
    public class VCenterLinkedModeSession : IVirtualInfrastructureEx
    {
        public VCenterLinkedModeSession(
            string name,
            IEnumerable<VCenterSession> linkedVCenterSessions)
        {
            Name = name;
            ManagedHosts = linkedVCenterSessions;
        }

        public string Id => "__LinkedModeRoot";

        public string Name { get; }

        public HypervisorType HypervisorType => HypervisorType.VmWare;

        public IEnumerable<IVirtualInfrastructureEx> ManagedHosts { get; }

        public void Connect()
        {
            throw new NotSupportedException("Reconnection is not supported");
        }

        public bool IsConnected { get; private set; } = true;

        /// <summary>
        /// Only the flag changes; the child sessions are left as they are.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
