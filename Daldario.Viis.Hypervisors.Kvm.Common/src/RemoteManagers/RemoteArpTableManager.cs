namespace Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Collections.Generic;
    using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
    using Daldario.VIIS.Logging;

    /// <summary>
    /// Reads and removes host address-table entries by running scripts through a script session.
    /// </summary>
    public static class RemoteArpTableManager
    {
        /// <summary>
        /// The MAC address is passed to the script in its string form; the result may hold no
        /// address or several.
        /// </summary>
        public static IEnumerable<IPAddress> GetCorrespondingIpAddressesFor(UnixPhysicalAddress macAddress,
                                                                            ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            return scriptsExecutionSession.RunScript<GetMacToIpMappingScript, IEnumerable<IPAddress>>(macAddress.ToString());
        }

        public static void DeleteEntryFor(IPAddress ipAddress, ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            // arp: deleting non-existing entry is an expected behaviour
            // there is no easy way to tell the caller that deletion wasn't performed
            // so manually check if ip address exists
            var registeredIpAddresses = GetRegisteredIpAddresses(scriptsExecutionSession);

            // Deletion only runs when the address is listed, because deleting a missing entry does
            // not fail and the caller could not tell it was skipped.
            if (registeredIpAddresses.Contains(ipAddress))
            {
                scriptsExecutionSession.RunScript<DeleteArpEntryScript>(ipAddress.ToString());
            }
        }

        /// <summary>
        /// The entries of the host's address table.
        /// </summary>
        public static IEnumerable<RemoteArpEntry> GetAddressList(ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            return GetRegisteredIpAddresses(scriptsExecutionSession).Select(ipAddress => new RemoteArpEntry(ipAddress.ToString())).ToArray();
        }

        /// <summary>
        /// Drops the host's entry of the address, if it has one, so that the host learns the
        /// address anew from the machine on the storage pool's host.
        /// </summary>
        public static void Update(string ipAddress, string poolTitle, ScriptsExecutionSessionBase scriptsExecutionSession, IComponentLogger logger)
        {
            logger.Debug($"Updating the address table entry of {ipAddress} (pool '{poolTitle}')");
            DeleteEntryFor(IPAddress.Parse(ipAddress), scriptsExecutionSession);
        }

        private static IEnumerable<IPAddress> GetRegisteredIpAddresses(ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            return scriptsExecutionSession.RunScript<GetArpIpAddressesScript, IEnumerable<IPAddress>>();
        }
    }

    /// <summary>
    /// One entry of a host's address table.
    /// </summary>
    public record RemoteArpEntry(string IpAddress);
}
