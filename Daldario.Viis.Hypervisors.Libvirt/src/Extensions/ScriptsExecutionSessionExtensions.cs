/*
 * Extension methods that run libvirt scripts through a session and turn the parsed output into
 * host objects: virtual networks, storage pools, RAM information, VM state and UUID, and state
 * change requests. Each method calls RunScript with a script type and its arguments and, where
 * needed, reshapes the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Common.Extensions;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Exceptions;
using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Network;
using Daldario.Viis.Hypervisors.Libvirt.Scripts;
using Daldario.Viis.Hypervisors.Libvirt.Storage;
using Daldario.VIIS.Logging;


namespace Daldario.Viis.Hypervisors.Libvirt.Extensions
{
    public static class ScriptsExecutionSessionExtensions
    {
        public static IEnumerable<IVirtualNetwork> GetVirtualNetworks(
            this ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            var networkAdapters = scriptsExecutionSession
                .RunScript<GetNetworkAdaptersScript, IEnumerable<LibvirtNetworkBase>>();
            var namedNetworks = scriptsExecutionSession
                .RunScript<GetNamedNetworksScript, IEnumerable<LibvirtNetworkBase>>();

            // The cast assumes the adapters script yields only LibvirtNetworkAdapter items.
            // Adapters whose address parses as loopback are dropped, and named networks are
            // appended afterwards without filtering. For example, a loopback adapter, one other
            // adapter and one named network yield two networks.
            return networkAdapters.Where(networkAdapter => !((LibvirtNetworkAdapter)networkAdapter).IsLoopback)
                .Concat(namedNetworks);
        }


        public static IEnumerable<LibvirtStoragePool> GetStoragePools(
            this ScriptsExecutionSessionBase scriptsExecutionSession, IComponentLogger logger)
        {
            // Pool names come from the active-pools script, and each name gets its own information
            // script call and XML dump. A pool whose lookup throws is passed with its name to the
            // error delegate, and null results are removed.
            return scriptsExecutionSession.RunScript<GetActivePoolTitlesScript, IEnumerable<string>>()
                .SelectNoThrow(poolName =>
                {
                    logger.Debug($"Trying to get information about storage pool: '{poolName}'.");
                    return LibvirtStoragePool.CreateFromDump(
                        scriptsExecutionSession.RunScript<GetPoolInformationScript, XDocument>(poolName));
                },
                (poolName, ex) => logger.Error(ex, $"Failed to get information about storage pool: '{poolName}'"))
                .Where(libvirtStoragePool => libvirtStoragePool != null);
        }

        public static RamInfo GetRamInfo(this ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            return scriptsExecutionSession.RunScript<GetRamInfoScript, RamInfo>();
        }

        public static VirtualMachineState GetVirtualMachineState(
            this ScriptsExecutionSessionBase scriptsExecutionSession, string virtualMachineName)
        {
            return scriptsExecutionSession.RunScript<GetVmStateScript, VirtualMachineState>(virtualMachineName);
        }

        public static string GetVirtualMachineUuid(
            this ScriptsExecutionSessionBase scriptsExecutionSession, string virtualMachineName)
        {
            // Reads the text of the uuid element directly under the root of the VM's XML dump and
            // trims whitespace. A missing document, root or element gives null instead of an
            // exception.
            return scriptsExecutionSession.RunScript<GetVmInformationScript, XDocument>(virtualMachineName)
                ?.Root?.Element(XName.Get("uuid"))?.Value?.Trim();
        }

        public static void RequestVirtualMachineStateSwitching(this ScriptsExecutionSessionBase scriptsExecutionSession,
            string virtualMachineName, VirtualMachineRequest requestType)
        {
            try
            {
                scriptsExecutionSession.RunScript<ChangeVmStateScript, string>(virtualMachineName,
                    ConvertToKvmAction(requestType));
            }
            catch (SshCommandException e) when (e.Message.IndexOf("error: Network not found:",
                    StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new DiagnosticsException(ProblemCodes.StartCommandTimedOut, e);
            }
        }

        /// <summary>
        /// Maps a request to the action word passed to the state change script, for example Reset
        /// to "reboot". Any value without a case throws NotSupportedException.
        /// </summary>
        private static string ConvertToKvmAction(VirtualMachineRequest requestType)
        {
            switch (requestType)
            {
                case VirtualMachineRequest.PowerOn:
                    return "start";

                case VirtualMachineRequest.Shutdown:
                    return "shutdown";

                case VirtualMachineRequest.Reset:
                    return "reboot";

                // Pause sends the "suspend" action and Resume sends the "resume" action.
                case VirtualMachineRequest.Pause:
                    return "suspend";

                case VirtualMachineRequest.Resume:
                    return "resume";

                default:
                    throw new NotSupportedException($"The request '{requestType}' is not supported.");
            }
        }
    }
}
