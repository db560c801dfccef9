/*
 * Guard methods that throw at once, each with its own exception type: null gives
 * ArgumentNullException, blank text ArgumentException, and a false condition
 * InvalidOperationException.
 */
using System;

namespace Common.ErrorHandling
{
    /// <summary>
    /// Argument and state checks that throw when a caller's promise does not hold.
    /// </summary>
    public static class Invariant
    {
        public static void IsNotNull(object? value, string? message = null)
        {
            if (value == null)
            {
                // Without a message, the exception names the parameter "value" rather than the
                // caller's argument.
                throw new ArgumentNullException(message ?? nameof(value));
            }
        }

        public static void IsValidString(string? value, string paramName)
        {
            // Text made only of whitespace fails too, as do null and empty.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"'{paramName}' must not be empty", paramName);
            }
        }

        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
