/*
 * Models one libvirt virtual machine on a remote host. Almost every member answers by running a
 * remote query through the shared scripts execution session, so repeated reads reflect the host's
 * current state. Two values are kept: the id, fetched once by name in the constructor, and the
 * metadata node, which is cached on its first read. ChangeState turns a request into a job. For a
 * shutdown, that job waits for the machine to reach ShutOff, then deletes the host's ARP entries
 * and rebuilds them for each active storage pool and each of the machine's current IP addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Common.Extensions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Libvirt.Extensions;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class LibvirtVirtualMachine : VirtualMachineBase<LibvirtVirtualMachine>
    {
        /// <summary>
        /// Used as a count of minutes in TimeSpan.FromMinutes; this is the longest wait for the
        /// machine to reach ShutOff.
        /// </summary>
        private const int FiveMinutes = 5;
        /// <summary>
        /// Used as a count of seconds in TimeSpan.FromSeconds; this is how often the state is
        /// polled while waiting.
        /// </summary>
        private const int OneSecond = 1;

        /// <summary>
        /// The one session every query and script of this machine runs through; the networks
        /// manager is built on the same session.
        /// </summary>
        private readonly ScriptsExecutionSessionBase _scriptsExecutionSession;
        private readonly LibvirtVirtualMachineNetworksManager _networkAdaptersManager;

        /// <summary>
        /// Backing store for Metadata, filled on first read through CachedValueContext.
        /// </summary>
        private Maybe<MetadataDomainDeclarationNode> _metadata;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// The base class gets a delegate that reads the SVM version from this machine's metadata
        /// node, which means a remote read on first use.
        /// </summary>
        public LibvirtVirtualMachine(
            string name,
            ScriptsExecutionSessionBase scriptsExecutionSession,
            IComponentLogger parentComponentLogger) : base(
            it => it.Metadata.Apply(metadataNode => metadataNode.GetSvmVersion(parentComponentLogger, name)))
        {
            // Name must be assigned before the next line, because the id lookup sends it to the
            // host.
            Name = name;
            _scriptsExecutionSession = scriptsExecutionSession;
            // The id is asked of the host once by name and kept, while State, IPs and the other
            // properties query again on every read.
            Id = _scriptsExecutionSession.GetVirtualMachineUuid(Name);
            // The configurer receives this machine and the same session, so adapter changes act on
            // this machine's domain.
            _networkAdaptersManager =
                new LibvirtVirtualMachineNetworksManager(new SvmDeclarationConfigurer(this, scriptsExecutionSession));
            _logger = parentComponentLogger.CreateChildLogger(GetType());
        }

        public override sealed string Id { get; }

        public override sealed string Name { get; }

        /// <summary>
        /// Not cached: each read runs a remote state query.
        /// </summary>
        public override sealed VirtualMachineState State => _scriptsExecutionSession.GetVirtualMachineState(Name);

        public override IJob ChangeState(VirtualMachineRequest requestType)
        {
            _logger.Debug($"Request to change the state of SVM '{Name}'. Request type is '{requestType}'.");
            // A shutdown request returns a completed job straight away when the machine is not
            // running, without contacting the host.
            if (!this.IsRunning() && requestType == VirtualMachineRequest.Shutdown)
            {
                return new CompletedJob();
            }

            // The work runs inside the started TaskJob, and the job is returned at once; callers
            // wait on it to see a failure or a timeout.
            return new TaskJob("Change virtual machines's state", (progressToken, cancellationToken) => changeState(), _logger)
                   .Start();

            void changeState()
            {
                // The switch request is sent for every request type, but only a shutdown continues
                // past this point.
                _scriptsExecutionSession.RequestVirtualMachineStateSwitching(Name, requestType);

                if (requestType != VirtualMachineRequest.Shutdown)
                {
                    return;
                }

                // The message text is chosen from the state read at this moment, before the wait
                // begins, and is later placed in the TimeoutException if the wait runs out.
                var notShutOffMessage = State == VirtualMachineState.ShutOff
                     ? $"Для виртуальной машины {Name} ожидается переход в состояние 'Отключена'. На данный момент переход не завершен."
                     : $"Виртуальная машина {Name} не выключена после выполнения операции 'Выключить'.";
                // Polls State once a second for up to five minutes; ThrowIfFailed rethrows the
                // job's failure, such as the TimeoutException built above, and ends the job with
                // an error.
                WaitForConditionJob.Start("Wait for the SVM to shut off", () => State == VirtualMachineState.ShutOff,
                        () => new TimeoutException(notShutOffMessage), TimeSpan.FromMinutes(FiveMinutes), TimeSpan.FromSeconds(OneSecond))
                    .WaitCompletion().ThrowIfFailed();

                // Deletes the host's ARP entry for each address that GetAddressList returns, in
                // ascending string order of the address text; IPAddress.Parse throws if an entry
                // is not a valid address.
                RemoteArpTableManager.GetAddressList(_scriptsExecutionSession)
                              .OrderBy(remoteArpEntry => remoteArpEntry.IpAddress)
                              .Select(remoteArpEntry => remoteArpEntry.IpAddress)
                              .Do(
                                   svmIpAddress =>
                                       RemoteArpTableManager.DeleteEntryFor(
                                           IPAddress.Parse(svmIpAddress),
                                           _scriptsExecutionSession));

                _logger.Info($"Updating the ARP table for '{Name}' SVM");
                // For each active pool title, IPs is read again and RemoteArpTableManager.Update
                // is called once per address, so two pools and three addresses give six updates.
                _scriptsExecutionSession.RunScript(new GetActivePoolTitlesScript()).ToList()
                                        .ForEach(
                                             poolTitle =>
                                                 IPs.ToList()
                                                    .ForEach(
                                                         svmIpAddress =>
                                                             RemoteArpTableManager.Update(
                                                                 svmIpAddress,
                                                                 poolTitle,
                                                                 _scriptsExecutionSession,
                                                                 _logger)));
            }
        }

        public override IEnumerable<string> IPs =>
            RemoteVirtualMachineManager.GetMacAddresses(Name, _scriptsExecutionSession)
                                       .SelectManyNoThrow(
                                            macAddress =>
                                                RemoteArpTableManager
                                                   .GetCorrespondingIpAddressesFor(
                                                        macAddress,
                                                        _scriptsExecutionSession),
                                            (macAddress, ex) =>
                                            {
                                                _logger.Warn(
                                                    ex,
                                                    $"Failed to get IP address for mac address {macAddress}");
                                            })
                                       .Where(ipAddress => !ipAddress.Equals(IPAddress.None))
                                       .Select(ipAddress => ipAddress.ToString());

        public override IEnumerable<INetworkAdapter> NetworkAdapters =>
            RemoteVirtualMachineManager.GetNetworkAdapters(Name, _scriptsExecutionSession);

        /// <summary>
        /// Read from the host on every access.
        /// </summary>
        public Kvm.Common.UnixPath ImagePath =>
            RemoteVirtualMachineManager.GetImageFilePath(Name, _scriptsExecutionSession);

        public override INetworkAdaptersManager NetworkAdaptersManager => _networkAdaptersManager;

        /// <summary>
        /// CachedValueContext receives the field by ref, so the fetched metadata is stored in
        /// _metadata and reused on later reads.
        /// </summary>
        private Maybe<MetadataDomainDeclarationNode> Metadata =>
            CachedValueContext.GetValue(ref _metadata, () => RemoteVirtualMachineManager.GetMetadata(Name, _scriptsExecutionSession));
    }
}
