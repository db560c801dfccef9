/*
 * Lists the service kinds; Unknown is member zero, so it is the default value.
 */
namespace OpenstackClient.Model
{
    public enum ServiceType
    {
        Unknown,
        Compute,
        Neutron,
        Keystone,
        Glance,
        Cinder
    }
}
