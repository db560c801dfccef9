/*
 * Exception with only a parameterless constructor; its type alone identifies the condition.
 */
using System;

namespace ViisLaService.Exceptions;

public class SecuredPathSubfoldersIntersectionFoundException: Exception
{
    public SecuredPathSubfoldersIntersectionFoundException() { }
}
