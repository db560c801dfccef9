namespace OpenstackClient.Interfaces
{
    using System;

    using OpenstackClient.Model;

    /// <summary>
    /// Service connection status info class.
    /// </summary>
    public class ServiceConnectionStatusInfo
    {
        /// <summary>
        /// Service type.
        /// </summary>
        public ServiceType ServiceType { get; }

        /// <summary>
        /// Service address.
        /// </summary>
        public Uri ServiceAddress { get; }

        /// <summary>
        /// Service protocol.
        /// </summary>
        public string Protocol { get; }

        /// <summary>
        /// Service api version.
        /// </summary>
        public string ApiVersion { get; }

        /// <summary>
        /// Service region.
        /// </summary>
        public string RegionId { get; }

        /// <summary>
        /// Service connection state.
        /// </summary>
        public ConnectionState ConnectionState { get; }

        /// <summary>
        /// Service connection state reason.
        /// </summary>
        public ConnectionStateReason ConnectionStateReason { get; }

        /// <summary>
        /// Service connection status message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Service connection last error/exception.
        /// </summary>
        public Exception LastError { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConnectionStatusInfo"/> class.
        /// </summary>
        /// <param name="serviceType">Service type.</param>
        /// <param name="serviceAddress">Service address.</param>
        /// <param name="protocol">Service protocol.</param>
        /// <param name="apiVersion">Service api version.</param>
        /// <param name="regionId">Service region identifier.</param>
        /// <param name="connectionState">Service connection state.</param>
        /// <param name="connectionStateReason">Service connection state reason.</param>
        /// <param name="message">Service status message.</param>
        /// <param name="error">Service connection exception, if any.</param>
        public ServiceConnectionStatusInfo(
            ServiceType serviceType,
            Uri serviceAddress,
            string protocol,
            string apiVersion,
            string regionId,
            ConnectionState connectionState,
            ConnectionStateReason connectionStateReason,
            string message,
            Exception error = null)
        {
            // The constructor takes every argument as given and checks none of them, so nulls are
            // accepted for the address, protocol, version, region and message. Message has no
            // default value, which forces callers to decide on it, but it may still be null.
            ServiceType = serviceType;
            ServiceAddress = serviceAddress;
            Protocol = protocol;
            ApiVersion = apiVersion;
            RegionId = regionId;
            // The service state is independent of the overall ConnectionStatusInfo state. One
            // service can be Disconnected while the client as a whole reports Connected.
            ConnectionState = connectionState;
            ConnectionStateReason = connectionStateReason;
            Message = message;
            // All properties are get-only, so a status change requires a new instance rather than
            // editing this one.
            LastError = error;
        }
    }
}
