namespace OpenstackClient.Interfaces
{
    /// <summary>
    /// Openstack client connection state reason.
    /// </summary>
    public enum ConnectionStateReason
    {
        /// <summary>
        /// None. Usually for connected state.
        /// </summary>
        None = 0,

        /// <summary>
        /// Disconnected.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Disposed.
        /// </summary>
        Disposed,

        /// <summary>
        /// Network error
        /// </summary>
        NetworkError,

        /// <summary>
        /// Invalid certificate.
        /// </summary>
        InvalidCertificate,

        /// <summary>
        /// Unauthorized
        /// </summary>
        Unauthorized,

        /// <summary>
        /// Not enough privileges.
        /// </summary>
        NotEnoughPrivileges,

        /// <summary>
        /// Server error.
        /// </summary>
        ServerError,

        /// <summary>
        /// Unknown error.
        /// </summary>
        UnknownError
    }
}
