/*
 * Reports whether a XenAPI network is flagged as the host's internal management network in its
 * other_config map.
 */
namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    internal static class NetworkExtensions
    {
        private const string ManagementNetworkKey = "is_host_internal_management_network";

        public static bool IsManagement(this XenAPI.Network network)
        {
            // A missing other_config map, a missing key or any value other than the exact
            // lowercase string "true" all give false, so "True" or "1" do not count.
            return network.other_config != null &&
                   network.other_config.TryGetValue(ManagementNetworkKey, out var managementNetworkValue) &&
                   managementNetworkValue == "true";
        }
    }
}
