/*
 * Defines the exception types for NSX-T failures, with NsxTException as the base and
 * NsxTRestException under it for REST calls. Catching NsxTRestException covers all four
 * subclasses. Two of them wrap a transport error with an empty message: one for an untrusted
 * certificate and one for any other connection failure. The other two carry a message and stand
 * for 401 and 403 replies.
 */
namespace Daldario.Viis.Infrastructures.NsxT.Exceptions;

public class NsxTRestCertificateUntrustedException : NsxTRestException
{
    /// <summary>
    /// The message is empty, so the wrapped exception holds the only detail.
    /// </summary>
    public NsxTRestCertificateUntrustedException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}

public class NsxTRestConnectionException : NsxTRestException
{
    public NsxTRestConnectionException(Exception inner)
        : base(string.Empty, inner)
    {
    }
}

public class NsxTException : Exception
{
    public NsxTException()
    {
    }

    public NsxTException(string message)
        : base(message)
    {
    }

    public NsxTException(string message, Exception inner)
        : base(message, inner)
    {
    }
}

public class NsxTRestException : NsxTException
{
    public NsxTRestException()
    {
    }

    public NsxTRestException(string message)
        : base(message)
    {
    }

    public NsxTRestException(string message, Exception inner)
        : base(message, inner)
    {
    }
}

public class NsxTRestForbiddenException : NsxTRestException
{
    public NsxTRestForbiddenException()
    {
    }

    public NsxTRestForbiddenException(string message)
        : base(message)
    {
    }
}

public class NsxTRestUnauthorizedException : NsxTRestException
{
    public NsxTRestUnauthorizedException()
    {
    }

    public NsxTRestUnauthorizedException(string message)
        : base(message)
    {
    }
}
