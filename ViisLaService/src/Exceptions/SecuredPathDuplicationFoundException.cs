/*
 * Exception type with only a parameterless constructor, so it carries no message.
 */
using System;

namespace ViisLaService.Exceptions;

public class SecuredPathDuplicationFoundException : Exception
{

    public SecuredPathDuplicationFoundException() { }
}
