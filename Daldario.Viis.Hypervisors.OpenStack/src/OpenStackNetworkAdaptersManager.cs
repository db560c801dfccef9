/*
 * Manages the network ports of one OpenStack server, identified by its UUID, and returns each
 * operation as a job that calls the project client. Clearing reads the server's port interfaces
 * once, then runs a queue that first detaches every interface and then deletes each port behind
 * it. Setting adapters from settings runs a queue that creates one port per configured entry,
 * collecting the new IDs in a list that the following attach job reads.
 */
using System;
using System.Collections.Generic;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.OpenStack.Settings;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    public class OpenStackNetworkAdaptersManager : INetworkAdaptersManager
    {
        private readonly IProjectClient _projectClient;
        /// <summary>
        /// Every project-client call in this class is scoped to this server UUID.
        /// </summary>
        private readonly string _vmUuid;
        private readonly IComponentLogger _logger;

        public OpenStackNetworkAdaptersManager(IProjectClient projectClient, string vmUuid, IComponentLogger logger)
        {
            _projectClient = projectClient;
            _vmUuid = vmUuid;
            _logger = logger;
        }

        public IJob SetAdapters(IEnumerable<INetworkAdapter> networkAdapters)
        {
            throw new NotSupportedException();
        }

        public IJob ClearAdapters()
        {
            // Interfaces are read when the job is built, so both steps act on this one snapshot.
            var nics = _projectClient.GetPortInterfacesAsync(_vmUuid).GetResult();

            // The steps are lambdas, so each TaskJob is built only when the queue invokes its
            // factory, not when ClearAdapters is called.
            var removeNetworkIfacesAndNetworkPortsJob = JobQueueProcessor.Start(
                new Func<IJob>[]
                {
                    () => TaskJob.StartNew(
                        "Delete port interfaces",
                        (progressToken, cancellationToken) =>
                        {
                            // Interfaces are detached before the ports themselves are deleted.
                            foreach (var nic in nics) _projectClient.DeletePortInterfaceAsync(_vmUuid, nic.PortId).GetResult();
                        }),
                    () => TaskJob.StartNew(
                        "Delete ports",
                        (progressToken, cancellationToken) =>
                        {
                            // A port that is already gone is only traced; any other error fails
                            // the job.
                            foreach (var nic in nics)
                                try
                                {
                                    _projectClient.DeletePortAsync(nic.PortId).GetResult();
                                }
                                catch (OpenstackNotFoundException ex)
                                {
                                    _logger.Trace($"Port is already deleted: {ex}");
                                }
                        }),
                },
            _logger, 
            optionalName: "Remove networks of OpenStack virtual machine");

            return removeNetworkIfacesAndNetworkPortsJob;
        }

        public IJob SetAdaptersWithSettings(OpenStackPortsSettings openStackPortsSettings)
        {
            // This buffer is shared so the second job attaches exactly the ports the first job
            // created.
            var createdPortIdsBuffer = new List<string>();

            // Port creation must finish before attachment, because the attach step reads the
            // filled buffer.
            var setNetworksJob = JobQueueProcessor.Start(
                new Func<IJob>[]
                {
                    () => CreatePortsForVm(openStackPortsSettings, createdPortIdsBuffer),
                    () => SetNetworksForVm(createdPortIdsBuffer)
                },
                _logger, 
                optionalName: "Set networks for OpenStack virtual machine");

            return setNetworksJob;
        }

        private IJob CreatePortsForVm(OpenStackPortsSettings openStackPortsSettings, List<string> createdPortIds)
        {
            var createPortsJob = TaskJob.StartNew(
                "Create ports for virtual machine",
                (progressToken, cancellationToken) =>
                {
                    // Ports are created one at a time in settings order, so the buffer keeps that
                    // order and attachment follows it; an empty settings list leaves the buffer
                    // empty and the attach step then does nothing.
                    foreach (var port in openStackPortsSettings.SvmNetworkPortSettings)
                    {
                        // If creation fails partway, ports created before the failure stay in the
                        // buffer and are not removed here.
                        var createdPort = _projectClient.CreatePortAsync(port).GetResult();

                        // Only the new port's ID is kept, and this buffer is the sole link between
                        // creation and SetNetworksForVm.
                        createdPortIds.Add(createdPort.Id);
                    }
                },
                _logger);

            return createPortsJob;
        }

        private IJob SetNetworksForVm(IEnumerable<string> portIds)
        {
            var setNetworksForVmJob = TaskJob.StartNew(
                "Set networks for OpenStack virtual machine",
                (progressToken, cancellationToken) =>
                {
                    // portIds is the shared list itself, enumerated only when this body runs, so
                    // it sees the IDs added by the creation job rather than the empty list it held
                    // when passed in.
                    foreach (var portId in portIds)
                    {
                        // Each port is attached with a separate call; an exception from any call
                        // ends the loop, and ports attached before it stay attached.
                        _projectClient.CreatePortInterfaceAsync(_vmUuid, new PortInterface { PortId = portId }).GetResult();
                    }
                },
                _logger);

            return setNetworksForVmJob;
        }
    }
}
