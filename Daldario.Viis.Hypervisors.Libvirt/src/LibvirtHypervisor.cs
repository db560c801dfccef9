/*
 * Represents a connected libvirt hypervisor whose queries and deletions run as scripts over one
 * shared scripts-execution session. CreateConnected builds that session and wraps it in a
 * hypervisor, disposing the session if construction fails. The disk, network, machine and memory
 * properties query through the session each time they are read. Deleting a machine is a queued job
 * that sets up a deployment session, stops the machine, removes its image and undefines its
 * domain, then disposes the deployment session in a continuation.
 */
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Deployment;
using Daldario.Viis.Hypervisors.Libvirt.Deployment.Rollback;
using Daldario.Viis.Hypervisors.Libvirt.Extensions;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Daldario.Viis.Hypervisors.Libvirt.BusinessRules;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public sealed class LibvirtHypervisor : KvmHypervisorBase
    {
        public static LibvirtHypervisor CreateConnected(
            LibvirtConnectionSettings connectionSettings,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger)
        {
            // This child logger is tagged with the host address and used for connection messages,
            // while the hypervisor itself is built with the parent logger.
            var logger = parentComponentLogger.CreateChildLogger<LibvirtHypervisor>(connectionSettings.Address.AsString);
            
            logger.Debug($"Connecting to Libvirt hypervisor {connectionSettings.Address}");
            ScriptsExecutionSessionBase? scriptsExecutionSession = null;
            try
            {
                // Initialize runs inside this rule; the lambda stores the session in the outer
                // variable so the catch block can dispose it if the hypervisor constructor throws
                // after the session was created.
                SudoRequiresTtyDiagnosticsRule.ApplyTo(
                    () => scriptsExecutionSession = ActiveLibvirtConnectionSession.Initialize(connectionSettings, sshClientFactory, logger));

                return new LibvirtHypervisor(connectionSettings, scriptsExecutionSession, sshClientFactory, parentComponentLogger);
            }
            catch(Exception ex)
            {
                logger.Error(ex, $"Failed to initialize {nameof(Libvirt)} Connection Session");
                scriptsExecutionSession?.Dispose();
                throw;
            }
        }

        private LibvirtHypervisor(
            VirtualInfrastructureConnectionSettings connectionSettings,
            ScriptsExecutionSessionBase scriptsExecutionSession,
            ISshClientFactory sshClientFactory,
            IComponentLogger parentComponentLogger)
            : base(connectionSettings, scriptsExecutionSession, sshClientFactory, parentComponentLogger)
        {
        }

        [DebuggerHidden]
        public override string Id => "__SessionRoot";

        [DebuggerHidden]
        public override HypervisorType HypervisorType => HypervisorType.Libvirt;

        /// <summary>
        /// Each read queries the storage pools again and returns a new list.
        /// </summary>
        public override IList<IVirtualDisk> Disks => ScriptsExecutionSession.GetStoragePools(Logger).Cast<IVirtualDisk>().ToList();

        public override IList<IVirtualNetwork> Networks => ScriptsExecutionSession.GetVirtualNetworks().ToList();

        /// <summary>
        /// A machine whose construction throws is reported through the second delegate, which logs
        /// a warning naming that machine.
        /// </summary>
        public override IList<IVirtualMachine> Machines => ScriptsExecutionSession
            .RunScript<GetVmNamesScript, IEnumerable<string>>()
            .SelectNoThrow(virtualMachineName => new LibvirtVirtualMachine(virtualMachineName, ScriptsExecutionSession, Logger), 
                (virtualMachineName, ex) => Logger.Warn(ex, $"Failed to initialize virtual machine named '{virtualMachineName}')"))
            .Cast<IVirtualMachine>()
            .ToList();

        public override long AvailablePhysicalMemory => ScriptsExecutionSession.GetRamInfo().AvailableMemory;

        public override IJob DeleteVirtualMachine(IVirtualMachine virtualMachine)
        {
            // Throws InvalidCastException for any machine that is not a LibvirtVirtualMachine.
            var libvirtVirtualMachine = (LibvirtVirtualMachine)virtualMachine;

            LibvirtDeploymentSession? deploymentSession = null;

            try
            {
                // Because the steps are passed as factories, the image and domain steps read
                // deploymentSession when they are created rather than now, when it is still null.
                var job = JobQueueProcessor.Start(new Func<IJob>[]
                {
                    () => TaskJob.StartNew("Initialize deployment session", (_, __) =>
                    {
                        deploymentSession = LibvirtDeploymentSession.Initialize(
                            ScriptsExecutionSession, "deployment", Logger);

                    }, Logger),
                    () =>
                    {
                        // The machine is stopped before its image is deleted and its domain
                        // undefined.
                        return libvirtVirtualMachine.EnsureIsStopped(Logger);
                    },
                    () => new DeleteSvmImageStep(libvirtVirtualMachine.ImagePath, deploymentSession).Run(new NoSettingsProvider()),
                    () => new UndefineSvmDomainStep(libvirtVirtualMachine.Name, deploymentSession).Run(new NoSettingsProvider())
                }, this.Logger);

                // The continuation releases the deployment session when the job ends; the null
                // check covers a job that ended before the first step assigned it.
                job.AttachContinuation(() =>
                {
                    Logger.Info("Start disposing deployment session");
                    deploymentSession?.Dispose();
                });

                return job;
            }
            catch(Exception ex)
            {
                Logger.Error(ex, $"Failed to delete Libvirt virtual machine '{libvirtVirtualMachine.Name}'");
                // Reached when starting the job or attaching the continuation throws; disposes a
                // session the first step may already have created.
                deploymentSession?.Dispose();
                throw;
            }

        }

        /// <summary>
        /// Each token shares this hypervisor's scripts session, SSH client factory and logger.
        /// </summary>
        public override IDeploymentToken CreateDeploymentToken()
            => new LibvirtDeploymentToken(this, ScriptsExecutionSession, SshClientFactory, Logger);
    }
}
