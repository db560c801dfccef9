namespace VmWareConnector.Exceptions;

/// <summary>
/// The TLS connection to the vCenter failed, mostly because its certificate is not trusted.
/// </summary>
public class VimSecurityNegotiationException : VimException
{
    public VimSecurityNegotiationException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
