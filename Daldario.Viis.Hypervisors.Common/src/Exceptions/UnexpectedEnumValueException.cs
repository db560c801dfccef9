/*
 * An exception for enum values that the caller's code does not handle, with the value put into the
 * message.
 */
using System;

namespace Daldario.Viis.Hypervisors.Common.Exceptions;

public class UnexpectedEnumValueException : Exception
{
    public UnexpectedEnumValueException(Enum value) : this(value, null)
    {
    }

    /// <summary>
    /// The message uses the enum's ToString result, so an undefined numeric value appears as its
    /// number.
    /// </summary>
    public UnexpectedEnumValueException(Enum value, Exception? innerException) : base(
        $"Unexpected enum value: {value}",
        innerException)
    {
    }
}
