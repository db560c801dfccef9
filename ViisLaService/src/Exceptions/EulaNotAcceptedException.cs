/*
 * Exception for a EULA and Privacy Policy that were not accepted; the parameterless constructor
 * supplies that default message.
 */
using System;

namespace ViisLaService.Exceptions;

public class EulaNotAcceptedException : Exception
{
    public EulaNotAcceptedException() : base("EULA and Privacy Policy are not accepted") { }
    public EulaNotAcceptedException(string message) : base(message) { }
}
