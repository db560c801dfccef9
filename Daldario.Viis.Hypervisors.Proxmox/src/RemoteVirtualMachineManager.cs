using System.Text.Json;
using System.Text.RegularExpressions;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Proxmox.ProxmoxApi.Interfaces;

namespace Daldario.Viis.Hypervisors.Proxmox
{
    /// <summary>
    /// Reads the network adapters of a machine from its configuration, where each adapter is an
    /// entry "net{N}" like "virtio=4A:11:22:00:00:A2,bridge=vmbr0". Every call reads the
    /// configuration again.
    /// </summary>
    public static class RemoteVirtualMachineManager
    {
        private static readonly Regex NetworkAdapterNameRegex = new(@"^net\d+$", RegexOptions.CultureInvariant);

        public static IEnumerable<string> GetNetworkAdapterNames(string virtualMachineId, IProxmoxApiClient proxmoxClient) =>
            GetNetworkAdapterEntries(virtualMachineId, proxmoxClient).Select(entry => entry.Key).ToList();

        /// <summary>
        /// An adapter without a bridge is left out; one without a MAC address gets an empty one.
        /// </summary>
        public static IEnumerable<INetworkAdapter> GetNetworkAdapters(string virtualMachineId, IProxmoxApiClient proxmoxClient) =>
            GetNetworkAdapterEntries(virtualMachineId, proxmoxClient)
                .Select(entry => entry.Value.Split(',')
                    .Select(part => part.Split('=', 2))
                    .Where(pair => pair.Length == 2)
                    .ToDictionary(pair => pair[0], pair => pair[1]))
                .Where(parameters => parameters.ContainsKey("bridge"))
                .Select(parameters => (INetworkAdapter)new NetworkAdapter(
                    new ProxmoxVirtualNetwork(parameters["bridge"]),
                    new Maybe<string>(parameters.GetValueOrDefault("virtio"))))
                .ToList();

        private static IEnumerable<KeyValuePair<string, string>> GetNetworkAdapterEntries(string virtualMachineId, IProxmoxApiClient proxmoxClient) =>
            (proxmoxClient.GetVirtualMachineConfig(virtualMachineId).Data ?? new Dictionary<string, JsonElement>())
                .Where(entry => NetworkAdapterNameRegex.IsMatch(entry.Key) && entry.Value.ValueKind == JsonValueKind.String)
                .Select(entry => new KeyValuePair<string, string>(entry.Key, entry.Value.GetString()!));
    }
}
