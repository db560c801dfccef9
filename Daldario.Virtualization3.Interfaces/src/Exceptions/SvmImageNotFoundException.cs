/*
 * Raised when no SVM image matches an ID; the ID appears unquoted in the message and is stored
 * under "svmImageId" in Data.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class SvmImageNotFoundException : Exception
{
    public string SvmImageId => Data["svmImageId"]?.ToString();

    public SvmImageNotFoundException(string id)
        : base($"The SVM image with ID: {id} was not found.")
    {
        Data["svmImageId"] = id;
    }
}
