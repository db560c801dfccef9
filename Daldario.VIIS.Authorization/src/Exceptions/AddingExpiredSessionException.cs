/*
 * Exception whose message carries the session id and the expiry time it had already passed.
 */
using System;

namespace Daldario.VIIS.Authorization.Exceptions;

public class AddingExpiredSessionException : Exception
{
    public AddingExpiredSessionException(string sessionId, DateTime validTo)
        : base($"Trying to add session with id {sessionId} that expired: {validTo}")
    {
        
    }
}
