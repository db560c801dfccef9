/*
 * Exception that carries a ConnectionProblemCode and uses the enum member's name as its message.
 * The one-argument constructor chains to the two-argument one with no inner exception.
 */
using System;

using Daldario.Virtualization3.Interfaces.Models.Infrastructure;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public class InfrastructureConnectionException : InfrastructureException
{
    public InfrastructureConnectionException(ConnectionProblemCode connectionProblemCode)
        : this(connectionProblemCode, null)
    {
    }

    public InfrastructureConnectionException(
        ConnectionProblemCode connectionProblemCode,
        Exception inner)
        : base(connectionProblemCode.ToString(), inner)
    {
        ConnectionProblemCode = connectionProblemCode;
    }

    public ConnectionProblemCode ConnectionProblemCode { get; }
}
