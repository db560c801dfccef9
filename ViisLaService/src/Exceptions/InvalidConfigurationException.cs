/*
 * Exception that carries a configuration error message along with the exception that caused it.
 */
using System;

namespace ViisLaService.Exceptions;

public class InvalidConfigurationException : Exception
{
    public InvalidConfigurationException(string message, Exception inner) : base(message, inner) { }
}
