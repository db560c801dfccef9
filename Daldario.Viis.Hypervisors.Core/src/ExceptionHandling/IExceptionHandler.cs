/*
 * Takes an exception and returns a boolean outcome of handling it.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core.ExceptionHandling
{
    public interface IExceptionHandler
    {
        bool Handle(Exception exception);
    }
}
