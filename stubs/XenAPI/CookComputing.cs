// Stand-in for the two exception types of the CookComputing.XmlRpc library (not served by any
// registry) that the project catches: the XML-RPC transport of this XenAPI replacement throws them.
namespace CookComputing.XmlRpc;

/// <summary>
/// The answer was not well-formed XML-RPC.
/// </summary>
public class XmlRpcIllFormedXmlException : Exception
{
    public XmlRpcIllFormedXmlException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// The server answered with an HTTP error status instead of an XML-RPC answer.
/// </summary>
public class XmlRpcServerException : Exception
{
    public XmlRpcServerException(string message)
        : base(message)
    {
    }
}
