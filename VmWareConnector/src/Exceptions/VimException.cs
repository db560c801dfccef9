namespace VmWareConnector.Exceptions;

/// <summary>
/// The vCenter could not be reached or did not answer as a vim25 service. SOAP faults that the
/// server answers with are not wrapped: they stay FaultException.
/// </summary>
public class VimException : Exception
{
    public VimException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
