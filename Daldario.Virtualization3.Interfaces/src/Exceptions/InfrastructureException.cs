/*
 * Base exception for infrastructure errors, with the three usual Exception constructors.
 * InfrastructureConnectionException derives from it; the other exception types here derive from
 * Exception directly.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public class InfrastructureException : Exception
{
    public InfrastructureException()
    {
    }

    public InfrastructureException(string message) : base(message)
    {
    }

    public InfrastructureException(string message, Exception inner) : base(message, inner)
    {
    }
}
