/*
 * Raised when an infrastructure is not connected. The ID goes into the message and into
 * Exception.Data, and the property reads it back from Data.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class InfrastructureNotConnectedException : Exception
{
    /// <summary>
    /// Nothing is kept in a field; a null ID stored in Data comes back as null through the
    /// null-conditional ToString.
    /// </summary>
    public string InfrastructureId => Data["infrastructureId"]?.ToString();

    public InfrastructureNotConnectedException(string infrastructureId)
        : base(GetMessage(infrastructureId))
    {
        Data["infrastructureId"] = infrastructureId;
    }

    /// <summary>
    /// Public and static, so the same text can be built without creating the exception.
    /// </summary>
    public static string GetMessage(string infrastructureId)
    {
        return $"The infrastructure with ID: {infrastructureId} is not connected.";
    }
}
