namespace Daldario.Ksc.Management.Model.ConnectionStatus;

/// <summary>
/// Additional information about <see cref="ConnectionState"/>, i.e. contains information about
/// reason of state changed.
/// </summary>
public enum ConnectionStateReason
{
    /// <summary>
    /// No reason for state, default value.
    /// </summary>
    None,

    /// <summary>
    /// KSC Management client was unable to connect to the KSC server
    /// because of networking problems (when host where KSC server is running
    /// is not reachable, or randomly changes its IP address within the network).
    /// </summary>
    NetworkError,

    /// <summary>
    /// Client got sertificate error when connecting to KSC server (or in case if certificate was removed
    /// on server side).
    /// </summary>
    InvalidCertificate,

    /// <summary>
    /// KSC Management client was unable to connect to the KSC server
    /// because of got authentication error, i.e. invalid credentials (login or password)
    /// was provided. Or authentication credentials are correct, but User was manually disconnected from KSC server.
    /// </summary>
    InvalidCredentials,

    /// <summary>
    /// User is disabled or has no permissions for accessing KSC server.
    /// </summary>
    NotEnoughPrivileges,

    /// <summary>
    /// KSC Management client was unable to connect to the KSC server
    /// because of KSC server errors (for example, KSC was stopped or there some network configuration
    /// changes were made).
    /// </summary>
    ServerError,

    /// <summary>
    /// Some unexpected internal error.
    /// </summary>
    UnknownError,
}
