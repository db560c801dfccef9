/*
 * Immutable snapshot of an infrastructure connection: status, problem code and optional details,
 * message and extra data. All values are set once, in the constructor.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class ConnectionInfo
{
    /// <summary>
    /// Only status and problem code are required; details, message and data default to null, so
    /// readers must check them before use.
    /// </summary>
    public ConnectionInfo(
        ConnectionStatus status,
        ConnectionProblemCode problemCode,
        ConnectionDetailsBase connectionDetails = null,
        string additionalMessage = null,
        object[] data = null)
    {
        this.ConnectionStatus = status;
        ProblemCode = problemCode;
        AdditionalMessage = additionalMessage;
        Data = data;
        ConnectionDetails = connectionDetails;
    }

    public ConnectionStatus ConnectionStatus { get; }

    public ConnectionProblemCode ProblemCode { get; }

    public ConnectionDetailsBase ConnectionDetails { get; }

    public string AdditionalMessage { get; }

    public object[] Data { get; }
}
