/*
 * Drives a single Xen host or pool through a XenSession held in _session, which is the only
 * mutable state and is null before Connect and after Disconnect. Connect builds the session
 * through ConnectionHelper with per-exception handlers, and an authentication failure is turned
 * into a diagnostics error. The Id, state, disk, network, machine and memory properties each run
 * ThrowIfNotConnected and then query the live session on every read, so their results are never
 * cached. Deployment and VM deletion pass _session.CoreSession into the Xen step classes that the
 * deployment provider also uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using CertificateHelper;
using Common;
using CookComputing.XmlRpc;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Core.ExceptionHandling;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Hypervisors.SettingsManagement;
using Daldario.Viis.Hypervisors.Xen.DeploySteps;
using Daldario.Viis.Hypervisors.Xen.Extensions;
using Daldario.Viis.Infrastructures.Model;
using XenAPI;
using ILogger = Daldario.VIIS.Logging.IComponentLogger;

namespace Daldario.Viis.Hypervisors.Xen

{
    public sealed class XenHypervisor : HypervisorBase, IHypervisor
    {
        /// <summary>
        /// Compared against the first entry of a Xen Failure's ErrorDescription in the connection
        /// handler.
        /// </summary>
        private const string AuthenticationFailed = "SESSION_AUTHENTICATION_FAILED";
        private readonly VirtualInfrastructureConnectionSettings _connectionSettings;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// Null until Connect succeeds and set back to null by Disconnect. IsConnected also
        /// requires its CoreSession to be non-null.
        /// </summary>
        private XenSession _session;

        public XenHypervisor(VirtualInfrastructureConnectionSettings connectionSettings, 
            ISshClientFactory sshClientFactory, ILogger parentComponentLogger)
        {
            // The address string serves both as the hypervisor name and as the context string of
            // the child logger.
            Name = connectionSettings.Address.AsString;
            _connectionSettings = connectionSettings;
            _sshClientFactory = sshClientFactory;
            _logger = parentComponentLogger.CreateChildLogger(typeof(XenHypervisor), connectionSettings.Address.AsString);
        }

        public override string Id
        {
            get
            {
                ThrowIfNotConnected();
                
                var originalHost = _session.OriginalHost;
                if (originalHost is null)
                {
                    throw new NullReferenceException($"Failed to get Id for hypervisor '{Name}'. " +
                                                     "OriginalHost of session is null.");
                }
                
                // Every read fetches the host record again, and the id is the uuid of the host
                // whose address matches the one this session was opened with.
                return originalHost.uuid;
            }
        }

        public override string Name { get; }

        /// <summary>
        /// A second Connect while connected throws instead of replacing the session, so callers
        /// must Disconnect first.
        /// </summary>
        public override void Connect()
        {
            if (IsConnected)
            {
                throw new InvalidOperationException("Connection cannot be established due to hypervisor is already connected");    
            }
            
            _session = EstablishConnection();
        }

        public override bool IsConnected => _session?.CoreSession != null;

        /// <summary>
        /// Calling this while already disconnected does nothing, so repeated calls have no effect.
        /// </summary>
        public override void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            
            _session.Disconnect();
            _session = null;
            _logger.Debug("Hypervisor has been successfully disconnected!");
        }

        public IDeploymentToken CreateDeploymentToken()
        {
            return XenDeploymentStepsProvider.CreateDeploymentToken(this, _session.CoreSession, _sshClientFactory, 
                _logger);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any IVirtualMachine that is not a
        /// XenVirtualMachine. The three job factories are passed in the order stop, delete disks,
        /// delete VM, and each one reads _session.CoreSession only when it is invoked.
        /// </summary>
        public IJob DeleteVirtualMachine(IVirtualMachine virtualMachine)
        {
            var xenVirtualMachine = (XenVirtualMachine)virtualMachine;
            return JobQueueProcessor.Start(new Func<IJob>[]
            {
                () => virtualMachine.EnsureIsStopped(_logger),
                () => new DeleteAssociatedVirtualDiskImageStep(() => xenVirtualMachine, _session.CoreSession)
                    .Run(new NoSettingsProvider()),
                () => new DeleteVirtualMachineStep(() => xenVirtualMachine, _session.CoreSession)
                    .Run(new NoSettingsProvider())
            }, _logger, false, null);
        }

        public override HypervisorType HypervisorType => HypervisorType.Xen;
        
        public HypervisorState HypervisorState
        {
            get
            {
                ThrowIfNotConnected();
                
                var originalHost = _session.OriginalHost;
                if (originalHost is null)
                {
                    throw new NullReferenceException("Failed to get hypervisor state. " +
                                                     "OriginalHost of session is null.");
                }

                // The enabled flag picks Running or Stopped, and a MAINTENANCE_MODE entry of
                // exactly "true" overrides both. For example, an enabled host with
                // MAINTENANCE_MODE "true" yields Maintenance, a disabled host without the key
                // yields Stopped, and "True" does not match.
                var state = originalHost.enabled ? HypervisorState.Running : HypervisorState.Stopped;
                if (originalHost.other_config.MaybeValue("MAINTENANCE_MODE").ValueOrDefault == "true")
                {
                    state = HypervisorState.Maintenance;
                }

                return state;
            }
        }

        public IList<IVirtualDisk> Disks
        {
            get
            {
                ThrowIfNotConnected();
                // Each storage object returned by the extension is cast to IVirtualDisk, and the
                // result is copied into a new list.
                return _session.GetWritableXenStorages(_logger).Cast<IVirtualDisk>().ToList();
            }
        }

        public IList<IVirtualNetwork> Networks
        {
            get
            {
                ThrowIfNotConnected();
                return _session.GetNotManagementNetworks(_logger).ToList();
            }
        }

        public IList<IVirtualMachine> Machines
        {
            get
            {
                ThrowIfNotConnected();
                // The machine list is fetched again from the current session on every read, so it
                // reflects deletions and reconnects.
                return _session.SelectVirtualMachinesFromOriginalHost(_logger).ToList();
            }
        }
        
        public long AvailablePhysicalMemory
        {
            get
            {
                ThrowIfNotConnected();
                return global::Common.Utils.GetPositiveValueOrDefault(_session.GetAvailablePhysicalMemory(), 0L, 0L);
            }
        }

        /// <summary>
        /// XenSession.Dispose calls Disconnect, which clears its CoreSession, so IsConnected turns
        /// false afterwards even though _session is not set to null here.
        /// </summary>
        public override void Dispose()
        {
            _session?.Dispose();
        }

        /// <summary>
        /// ConnectionHelper receives the settings, a factory that opens a fresh XenSession for each
        /// server address it tries, and the handlers. A WebException is only logged at debug level,
        /// while a Xen Failure is logged as an error and, for an authentication failure, replaced
        /// by a DiagnosticsException with the wrong-login codes.
        /// </summary>
        private XenSession EstablishConnection()
        {
            return ConnectionHelper
                .CreateConnection(_connectionSettings, 
                    serverAddress =>
                    {
                        var session = new XenSession(_logger.ParentComponentLogger());
                        session.Connect(serverAddress, _connectionSettings.CredentialSettings.UserName,
                            _connectionSettings.CredentialSettings.Password);
                        return session;
                    },
                    new IExceptionHandler[]
                 {
                     new ExceptionHandler<WebException>(exception =>
                         _logger.Debug("Cannot establish connection with remote server using current parameters. " +
                                       exception.Message)),
                     new ExceptionHandler<Failure>(xenException =>
                     {
                         LogXenException(xenException);
                         
                         // Only the first description entry is checked, and any other Failure code
                         // is logged without being converted here.
                         if (xenException.ErrorDescription[0] == AuthenticationFailed)
                         {
                            throw new DiagnosticsException(ProblemCodes.XenIncorrectLoginOrPassword, 
                                RecommendationCodes.XenIncorrectLoginOrPassword);
                         }
                     })
                },
                    _logger);
        }

        private void LogXenException(Failure xenException)
        {
            // The failure's own text and all of its description entries, joined with commas, are
            // written as a single error message.
            var message = $"Xen exception has been occured: {xenException}\n" +
                          $"Description: {string.Join(", ", xenException.ErrorDescription.ToArray())}";
            _logger.Error(message);
        }

        private void ThrowIfNotConnected()
        {
            if (IsConnected)
            {
                return;
            }
            
            // Frame 1 is the direct caller, so a read of Disks while disconnected reports the
            // getter's compiled name, get_Disks. The null-conditional operators leave the name
            // empty in the message if the frame or method cannot be resolved.
            var callerMethodName = new StackTrace()
                .GetFrame(1)
                ?.GetMethod()
                ?.Name;

            var message = $"Method {callerMethodName} could not be called in disconnected state";
            
            _logger.Error(message);
            throw new InvalidOperationException(message);
        }
    }
}
