/*
 * Extension helpers over XenAPI VM references. They filter reference sequences by VM record
 * fields, read an SVM version from other_config, test host binding, list IPv4 addresses from guest
 * metrics and find a VM's one disk image. Most helpers fetch a fresh VM record over the session
 * through get_record or GetInstance. The reference filters are lazy, so those calls happen only
 * when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.VIIS.Logging;
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    internal static class VirtualMachineExtensions
    {
        /// <summary>
        /// Deferred: each record is fetched as its element is enumerated, and again on every
        /// enumeration. Any API failure is thrown during enumeration, not when Filter is called.
        /// </summary>
        public static IEnumerable<XenRef<VM>> Filter(
            this IEnumerable<XenRef<VM>> notFilteredVirtualMachineReferences,
            Func<VM, bool> virtualMachinePredicate,
            XenSession currentSession)
        {
            Session coreSession = currentSession.CoreSession;
            return notFilteredVirtualMachineReferences.Where(virtualMachineReference =>
            {
                VM virtualMachine = VM.get_record(coreSession, virtualMachineReference);
                return virtualMachinePredicate(virtualMachine);
            });
        }

        public static IEnumerable<XenRef<VM>> SelectStartableMachines(
            this IEnumerable<XenRef<VM>> virtualMachineReferences,
            XenSession currentSession)
        {
            // Keeps only real VMs, dropping snapshots and templates.
            return virtualMachineReferences.Filter(virtualMachine => !virtualMachine.is_a_snapshot && !virtualMachine.is_a_template, currentSession);
        }

        public static IEnumerable<XenRef<VM>> ExcludeControlDomainMachine(
            this IEnumerable<XenRef<VM>> virtualMachineReferences,
            XenSession currentSession)
        {
            // Drops the host's control domain.
            return virtualMachineReferences.Filter(virtualMachine => !virtualMachine.is_control_domain, currentSession);
        }

        /// <summary>
        /// Returns null when other_config is absent, has no non-empty "svm_version", or the
        /// reference is an invalid VM handle; "2.1.0" yields Version 2.1.0. A malformed version
        /// string throws from the Version constructor and is not caught here.
        /// </summary>
        public static Maybe<Version> GetSvmVersion(this XenRef<VM> svmReference, Session currentSession)
        {
            try
            {
                VM virtualMachine = svmReference.GetInstance(currentSession);

                return virtualMachine.other_config == null
                       ? null
                       : virtualMachine
                         .other_config.TryGetValue("svm_version", out string svmVersion) && Condition.IsNotNullOrEmpty(svmVersion)
                           ? new Maybe<Version>(new Version(svmVersion))
                           : null;
            }
            catch (Failure failure)
            {
                // Only a stale VM handle counts as "no version"; every other Failure is rethrown.
                if (failure.IsCausedByInvalidVirtualMachineReference())
                {
                    return null;
                }

                throw;
            }
        }

        public static bool IsLinkedToOriginalHost(this VM virtualMachine, XenSession currentSession)
        {
            // True when affinity or resident_on points at the session's original host, or when
            // neither is set.
            return virtualMachine.IsLinkedToHost(currentSession.OriginalHostReference) || virtualMachine.HostBindingIsNotSpecified();
        }

        /// <summary>
        /// Returns no addresses unless the VM is running and has a non-null guest metrics
        /// reference. The result is a lazy filter over the metrics' network values.
        /// </summary>
        public static IEnumerable<string> GetIpAddresses(
            this XenRef<VM> virtualMachineReference,
            Session currentSession,
            IComponentLogger logger)
        {
            VM virtualMachine = virtualMachineReference.GetInstance(currentSession);
            if (virtualMachine.power_state == vm_power_state.Running)
            {
                XenRef<VM_guest_metrics> metricsReference = virtualMachine.guest_metrics;
                if (!metricsReference.IsNull())
                {
                    var networks = VM_guest_metrics.get_record(currentSession, metricsReference).networks;

                    Dictionary<string, string>.ValueCollection ipAddresses = networks.Values;
                    // Every reported value is logged, including non-IPv4 ones that the next line
                    // drops.
                    LogInformationAboutFoundNetworks(logger, ipAddresses.ToList(), virtualMachine);

                    return networks.Values.Where(NetworkAddressChecker.IsIPv4);
                }
            }

            return Enumerable.Empty<string>();
        }

        public static XenRef<VDI> GetAssociatedVirtualDiskImage(this XenRef<VM> virtualMachineReference, Session currentSession)
        {
            // VBDs whose VDI is the null reference are skipped. Single throws
            // InvalidOperationException when no VBD, or more than one VBD, has a real VDI.
            return VM.get_VBDs(currentSession, virtualMachineReference)
                     .Select(virtualBlockDevice => VBD.get_VDI(currentSession, virtualBlockDevice))
                     .Single(virtualDiskImage => !virtualDiskImage.IsNull());
        }

        public static VM GetInstance(this XenRef<VM> virtualMachineReference, Session currentSession) =>
            VM.get_record(currentSession, virtualMachineReference);

        private static bool HostBindingIsNotSpecified(this VM virtualMachine)
        {
            // Unbound means both affinity and resident_on are the null reference.
            return virtualMachine.affinity.IsNull() && virtualMachine.resident_on.IsNull();
        }

        private static bool IsLinkedToHost(this VM virtualMachine, XenRef<Host> hostReference)
        {
            return virtualMachine.affinity.Equals(hostReference) || virtualMachine.resident_on.Equals(hostReference);
        }

        private static void LogInformationAboutFoundNetworks(
            IComponentLogger logger,
            ICollection<string> ipAddresses,
            VM virtualMachine)
        {
            // Writes one trace per address, then a summary with the count.
            var virtualMachineName = virtualMachine.name_label;
            var messages = ipAddresses.Select(ipAddress => $"Virtual machine {virtualMachineName} - found ip: {ipAddress}");
            foreach (var message in messages)
            {
                logger.Trace(message);
            }
            var summary = $"Virtual machine {virtualMachineName} - found {ipAddresses.Count} addresses";
            logger.Trace(summary);
        }
    }
}
