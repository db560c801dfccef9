namespace OpenstackClient.Interfaces
{
    /// <summary>
    /// Openstack client connection states.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 0,

        /// <summary>
        /// Connected
        /// </summary>
        Connected = 1
    }
}
