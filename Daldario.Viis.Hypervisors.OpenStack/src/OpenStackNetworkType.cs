namespace Daldario.Viis.Hypervisors.OpenStack
{
    /// <summary>
    /// How an SVM network gets its addresses, which decides whether static IPs must be supplied.
    /// </summary>
    public enum OpenStackNetworkType
    {
        /// <summary>
        /// Unmanaged: addresses are assigned manually
        /// </summary>
        Unmanaged,

        /// <summary>
        /// Managed, addresses are assigned by DHCP
        /// </summary>
        ManagedDhcp,

        /// <summary>
        /// Managed, addresses assigned manually
        /// </summary>
        ManagedStaticIp
    }
}
