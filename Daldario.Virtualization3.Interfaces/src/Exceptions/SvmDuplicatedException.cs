/*
 * Raised when an SVM ID already exists in an infrastructure. Both IDs appear in the message and
 * are stored in Data, where the two properties read them.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class SvmDuplicatedException : Exception
{
    public string InfrastructureId => Data["infrastructureId"]?.ToString();

    public string SvmId => Data["svmId"]?.ToString();

    /// <summary>
    /// Data keys must match the property getters exactly, or the getters return null.
    /// </summary>
    public SvmDuplicatedException(string infrastructureId, string svmId) : base(
        $"The SVM with ID: {svmId} already exists in infrastructure: {infrastructureId}.")
    {
        Data["infrastructureId"] = infrastructureId;
        Data["svmId"] = svmId;
    }
}
