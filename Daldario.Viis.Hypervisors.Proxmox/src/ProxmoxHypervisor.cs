/*
 * Exposes a Proxmox host as a hypervisor built on two connections: an SSH script session created
 * by ActiveProxmoxConnectionSession and a Proxmox API client. Disks, networks and machines are
 * fetched from the API client and built into a new list on every property read. Available memory
 * is read by running the RAM-info script over the SSH session. Deleting a machine hands three job
 * factories to JobQueueProcessor: set up a deployment session, ensure the machine is stopped, and
 * run the delete step. The deployment session is disposed in a continuation, or in the catch if
 * starting the job throws. Deployment tokens receive lambdas that return this instance's API
 * client and script session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Proxmox.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Proxmox.Deployment;
using Daldario.Viis.Hypervisors.Proxmox.Extensions;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;
using Daldario.Viis.Hypervisors.Proxmox.Settings;
using Daldario.Viis.Hypervisors.Proxmox.Storage;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using Daldario.Viis.Hypervisors.Core.Extensions;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// Represents a hypervisor that is implemented through Proxmox tools.
    /// </summary>
    public sealed class ProxmoxHypervisor : KvmHypervisorBase
    {
        /// <summary>
        /// The API client behind every inventory query. CreateDeploymentToken passes a lambda
        /// returning this same instance.
        /// </summary>
        private readonly IProxmoxApiClient _connectedProxmoxClient;

        /// <inheritdoc />
        public override string Id => "__SessionRoot";

        /// <inheritdoc />
        public override HypervisorType HypervisorType => HypervisorType.Proxmox;

        /// <inheritdoc />
        public override IList<IVirtualDisk> Disks => StorageFactory.CreateStorages(_connectedProxmoxClient.GetStorages(), Logger).ToList();

        /// <inheritdoc />
        public override IList<IVirtualNetwork> Networks => _connectedProxmoxClient.GetActiveVirtualNetworks().ToList();

        /// <inheritdoc />
        public override IList<IVirtualMachine> Machines => _connectedProxmoxClient.GetVirtualMachines(Logger).ToList();

        /// <inheritdoc />
        public override long AvailablePhysicalMemory => ScriptsExecutionSession.GetRamInfo().AvailableMemory;

        private ProxmoxHypervisor(
            VirtualInfrastructureConnectionSettings connectionSettings,
            ScriptsExecutionSessionBase scriptsExecutionSession,
            IProxmoxApiClient connectedProxmoxClient,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger
        ) : base(connectionSettings, scriptsExecutionSession, sshClientFactory, parentComponentLogger)
        {
            _connectedProxmoxClient = connectedProxmoxClient;
        }

        /// <summary>
        /// Connects to Proxmox hypervisor.
        /// </summary>
        /// <param name="connectionSettings">The connection settings.</param>
        /// <param name="sshClientFactory">Factory for SSH clients.</param>
        /// <param name="parentComponentLogger">The logger.</param>
        /// <returns>Instance of <see cref="ProxmoxHypervisor"/>.</returns>
        public static ProxmoxHypervisor CreateConnected(ProxmoxConnectionSettings connectionSettings, ISshClientFactory sshClientFactory, IComponentLogger parentComponentLogger)
        {
            // Child logger tagged with the host address, used for the connection message, the SSH
            // session and the API client.
            var childLogger = parentComponentLogger.CreateChildLogger(typeof(ProxmoxHypervisor), connectionSettings.Address.AsString);

            childLogger.Debug($"Connecting to Proxmox hypervisor {connectionSettings.Address}");

            // C# evaluates arguments left to right, so the SSH session is connected and its
            // scripts uploaded before the API client is created.
            return new ProxmoxHypervisor(
                connectionSettings,
                ActiveProxmoxConnectionSession.Initialize(connectionSettings, sshClientFactory, childLogger),
                ProxmoxApi.ProxmoxApiClient.Create(connectionSettings, childLogger),
                sshClientFactory,
                parentComponentLogger
            );
        }

        /// <inheritdoc />
        public override IJob DeleteVirtualMachine(IVirtualMachine virtualMachine)
        {
            // A machine that is not a ProxmoxVirtualMachine throws InvalidCastException here. The
            // catch below then rethrows it with deploymentSession still null.
            var proxmoxVirtualMachine = (ProxmoxVirtualMachine)virtualMachine;

            // Captured by the first job's lambda and by the continuation. It stays null until that
            // first job actually runs Initialize.
            ProxmoxDeploymentSession? deploymentSession = null;

            try
            {
                // Factories are passed in the order initialize, stop, delete. The first job
                // assigns the captured deploymentSession, and the delete step runs with a
                // NoSettingsProvider.
                var job = JobQueueProcessor.Start(
                    new Func<IJob>[]
                    {
                        () => TaskJob.StartNew("Initialize deployment session", (_, __) => deploymentSession = ProxmoxDeploymentSession.Initialize(ScriptsExecutionSession, "deployment", Logger), Logger),
                        () => proxmoxVirtualMachine.EnsureIsStopped(Logger),
                        () => new DeleteVirtualMachineStep(proxmoxVirtualMachine).Run(new NoSettingsProvider())
                    },
                    Logger);

                // The continuation disposes the deployment session once the job completes. The
                // null-conditional call covers the case where the first job never assigned it.
                job.AttachContinuation(() =>
                {
                    Logger.Info("Start disposing deployment session");
                    deploymentSession?.Dispose();
                    Logger.Info("Completed disposing deployment session");
                }, 500);

                // The job is returned while it may still be running, and cleanup is left to the
                // continuation.
                return job;
            }
            catch (Exception)
            {
                // This path runs only when building or starting the job throws synchronously. A
                // failure while disposing is logged and swallowed, so the original exception is
                // the one rethrown.
                try
                {
                    deploymentSession?.Dispose();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Failed to dispose Proxmox deployment session");
                }

                throw;
            }
        }

        /// <inheritdoc />
        public override IDeploymentToken CreateDeploymentToken() => new ProxmoxDeploymentToken(this, () => _connectedProxmoxClient, () => ScriptsExecutionSession, SshClientFactory, Logger);
    }
}
