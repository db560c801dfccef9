using System;

namespace Daldario.Ksc.Management.Model.ConnectionStatus;

/// <summary>
/// Object with information about connection status (connection state, state reason, error message and last exception).
/// </summary>
public class ConnectionStatusInfo
{
    /// <summary>
    /// Every property has a private setter, so the object cannot change after construction. Build a
    /// new instance for each state change. LastError is optional and defaults to null.
    /// </summary>
    public ConnectionStatusInfo(ConnectionState connectionState, ConnectionStateReason connectionStateReason, string message, Exception? error = null)
    {
        ConnectionState = connectionState;
        ConnectionStateReason = connectionStateReason;
        Message = message;
        LastError = error;
    }

    /// <summary>
    /// Current connection state.
    /// </summary>
    public ConnectionState ConnectionState { get; private set; }

    /// <summary>
    /// Reason for the failed connection being established.
    /// </summary>
    public ConnectionStateReason ConnectionStateReason { get; private set; }

    /// <summary>
    /// Reason for the failed connection being established in human-readable form.
    /// </summary>
    public string Message { get; private set; }

    /// <summary>
    /// Last error received during connection lifetime.
    /// </summary>
    public Exception? LastError { get; private set; }

    /// <summary>
    /// A null LastError prints as empty quotes.
    /// </summary>
    public override string ToString()
    {
        return $"ConnectionState = '{ConnectionState}', ConnectionStateReason = '{ConnectionStateReason}', Message = '{Message}', LastError = '{LastError}'";
    }
}
