namespace Daldario.Ksc.Management.Model.ConnectionStatus;

/// <summary>
/// Connection state.
/// </summary>
public enum ConnectionState
{
    /// <summary>
    /// Client is disconnected.
    /// </summary>
    Disconnected,

    /// <summary>
    /// Client has started to connect to the KSC server and now in the middle of the process.
    /// </summary>
    Connecting,

    /// <summary>
    /// Client is successfully connected to the KSC server.
    /// </summary>
    Connected,

    /// <summary>
    /// Client is disconnected from the KSC server for some reasons (server side issue, network issue or
    /// invalid credentials) and now trying to restore connection.
    /// </summary>
    Reconnecting,
}
