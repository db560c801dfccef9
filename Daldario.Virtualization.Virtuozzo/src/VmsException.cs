/*
 * Exception for an error response, carrying the server's message and the code that callers match
 * on.
 */
using Daldario.Virtualization.Virtuozzo.Models;

using System;

namespace Daldario.Virtualization.Virtuozzo;

public class VmsException : Exception
{
    public VmsException(ErrorInfoDto errorInfo)
        : base(errorInfo.Message)
    {
        Code = errorInfo.Code;
    }

    public string Code { get; }
}
