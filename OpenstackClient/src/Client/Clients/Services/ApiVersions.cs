/*
 * Holds the API version strings, each with its leading "v", for the Compute, Glance, Neutron and
 * Cinder service clients.
 */
namespace OpenstackClient.Client.Clients.Services
{
    internal static class ApiVersions
    {
        public const string Compute_2_1 = "v2.1";

        public const string Glance_2 = "v2";

        public const string Neutron_2_0 = "v2.0";

        public const string Cinder_3 = "v3";
    }
}
