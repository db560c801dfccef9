namespace OpenstackClient.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Connection status info class.
    /// </summary>
    public class ConnectionStatusInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionStatusInfo"/> class.
        /// </summary>
        /// <param name="connectionState">Connection state.</param>
        /// <param name="connectionStateReason">Connection state reason.</param>
        /// <param name="message">Message.</param>
        /// <param name="error">Exception.</param>
        public ConnectionStatusInfo(
            ConnectionState connectionState,
            ConnectionStateReason connectionStateReason,
            string message = null,
            Exception error = null)
        {
            // The values are stored as given, with no check that the reason fits the state. For
            // example, Connected with NetworkError is accepted.
            ConnectionState = connectionState;
            ConnectionStateReason = connectionStateReason;
            Message = message;
            LastError = error;
            // The list starts empty rather than null, so readers can enumerate it without a null
            // check. Callers replace the whole list through the setter rather than adding to it.
            ServicesConnectionStatuses = new List<ServiceConnectionStatusInfo>();
        }

        /// <summary>
        /// Connection state.
        /// </summary>
        public ConnectionState ConnectionState { get; }

        /// <summary>
        /// Connection state reason.
        /// </summary>
        public ConnectionStateReason ConnectionStateReason { get; }

        /// <summary>
        /// Connection status message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Last error/exception.
        /// </summary>
        public Exception LastError { get; }

        /// <summary>
        /// Gets or sets services connection status infos.
        /// </summary>
        public IReadOnlyList<ServiceConnectionStatusInfo> ServicesConnectionStatuses { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // LastError is rendered with Exception.ToString, so the output includes the exception
            // type and stack trace. A null Message or LastError shows as empty quotes.
            return $"ConnectionState = '{ConnectionState}', ConnectionStateReason = '{ConnectionStateReason}', Message = '{Message}', LastError = '{LastError}'";
        }
    }
}
