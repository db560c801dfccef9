/*
 * Translates in both directions between the library's exception types and ConnectionStateReason
 * values, so a failure can be kept as a status reason and later turned back into an exception. The
 * two methods are not a full round trip: an OpenstackNotFoundException becomes UnknownError, and
 * that converts back to a plain OpenstackException.
 */
namespace OpenstackClient.Interfaces.Extensions
{
    using System;

    using OpenstackClient.Exceptions;

    /// <summary>
    /// Extensions for class <see cref="ConnectionStatusInfo"/> .
    /// </summary>
    public static class ConnectionStatusInfoExtensions
    {
        /// <summary>
        /// Convert exception to connection state reason.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <returns>Connection state reason.</returns>
        public static ConnectionStateReason ToConnectionStateReason(this Exception e)
        {
            // Type patterns are tried from top to bottom. Each listed Openstack type derives
            // directly from OpenstackException, not from another listed type, so their order does
            // not change the result. A null exception or a plain OpenstackException matches no
            // case and falls to default.
            switch (e)
            {
                case OpenstackUnauthorizedException _:
                    return ConnectionStateReason.Unauthorized;

                case OpenstackCertificateException _:
                    return ConnectionStateReason.InvalidCertificate;

                case OpenstackConnectionException _:
                    return ConnectionStateReason.NetworkError;

                case OpenstackForbiddenException _:
                    return ConnectionStateReason.NotEnoughPrivileges;

                // Not found has no reason of its own, so it shares UnknownError with the default
                // case.
                case OpenstackNotFoundException _:
                    return ConnectionStateReason.UnknownError;

                case OpenstackDisconnectedException _:
                    return ConnectionStateReason.Disconnected;

                case OpenstackServiceUnavailableException _:
                    return ConnectionStateReason.ServerError;

                // ObjectDisposedException is a framework type, not one of this library's, and maps
                // to Disposed. ToException turns Disposed back into the same type.
                case ObjectDisposedException _:
                    return ConnectionStateReason.Disposed;

                default:
                    return ConnectionStateReason.UnknownError;
            }
        }

        /// <summary>
        /// Convert connection state reason to exception.
        /// </summary>
        /// <param name="state">Connection state reason.</param>
        /// <param name="message">Message.</param>
        /// <returns>Exception.</returns>
        public static Exception ToException(this ConnectionStateReason state, string message = null)
        {
            // Every branch returns a new exception without throwing it.
            // None and UnknownError both reach the default case.
            switch (state)
            {
                // The single-string constructor of ObjectDisposedException takes an object name,
                // so message is passed in as that name.
                case ConnectionStateReason.Disposed:
                    return new ObjectDisposedException(message);

                case ConnectionStateReason.NetworkError:
                    return new OpenstackConnectionException(message);

                case ConnectionStateReason.Disconnected:
                    return new OpenstackDisconnectedException(message);

                case ConnectionStateReason.InvalidCertificate:
                    return new OpenstackCertificateException(message);

                case ConnectionStateReason.Unauthorized:
                    return new OpenstackUnauthorizedException(message);

                case ConnectionStateReason.NotEnoughPrivileges:
                    return new OpenstackForbiddenException(message);

                case ConnectionStateReason.ServerError:
                    return new OpenstackServiceUnavailableException(message);

                default:
                    return new OpenstackException(message);
            }
        }
    }
}
