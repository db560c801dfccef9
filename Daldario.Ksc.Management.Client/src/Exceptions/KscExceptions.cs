/*
 * Exception hierarchy for the client in which every type derives from KscClientException, so
 * catching that one type covers any failure raised here. The subclasses add only constructors that
 * forward to it. Those taking just an inner exception pass an empty message, so the detail lives
 * in InnerException. RestClient maps HTTP status codes and server error codes onto these types.
 */
namespace Daldario.Ksc.Management.Client.Exceptions;

using System;

public class KscConnectionException : KscClientException
{
    public KscConnectionException()
    {
    }

    public KscConnectionException(string message) : base(message)
    {
    }

    public KscConnectionException(Exception inner) : base(string.Empty, inner)
    {
    }
}

public class KscForbiddenException : KscClientException
{
    public KscForbiddenException(Exception inner) : base(string.Empty, inner)
    {
    }
    
    public KscForbiddenException()
    {
    }
}

public class KscNotFoundException : KscClientException
{
    public KscNotFoundException(string? message = null, Exception? innerException = null) 
        : base(message, innerException)
    {
    }

    /// <summary>
    /// An inner exception alone gets an empty message, matching the other single-inner
    /// constructors.
    /// </summary>
    public KscNotFoundException(Exception? innerException) : base(string.Empty, innerException)
    {
    }

    public KscNotFoundException()
    {
    }
}


/// <summary>
/// Base of all client exceptions; SendRequestAsync and ConvertToKscException raise it directly for
/// failures that have no more specific type.
/// </summary>
public class KscClientException : Exception
{
    public KscClientException()
    {
    }

    public KscClientException(string message) : base(message)
    {
    }

    /// <summary>
    /// The inner exception may be null, so callers can supply a message without a cause.
    /// </summary>
    public KscClientException(string message, Exception? inner) : base(message, inner)
    {
    }
}

public class KscPasswordPolicyException : KscClientException
{
    public KscPasswordPolicyException()
    {
    }

    /// <summary>
    /// Takes a nullable message; RestClient passes the server's error message for error code 1193.
    /// </summary>
    public KscPasswordPolicyException(string? messsage) : base(messsage)
    {
    }
}

public class KscProtocolException : KscClientException
{
    public KscProtocolException()
    {
    }

    public KscProtocolException(Exception inner) : base(string.Empty, inner)
    {
    }
}

public class KscUnauthorizedException : KscClientException
{
    public KscUnauthorizedException(Exception inner) : base(string.Empty, inner)
    {
    }
    
    public KscUnauthorizedException()
    {
    }
}

public class KscUntrustedException : KscClientException
{ 
    public KscUntrustedException()
    {
    }

    public KscUntrustedException(Exception inner) : base(string.Empty, inner)
    {
    }
}

public class KscUserAlreadyExistsException : KscClientException
{
    public KscUserAlreadyExistsException()
    {
    }

    public KscUserAlreadyExistsException(string message) : base(message)
    {
    }
}
