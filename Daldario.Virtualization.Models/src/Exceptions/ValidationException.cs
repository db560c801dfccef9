/*
 * Signals invalid input with HTTP 400 Bad Request and the caller's message.
 */
using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    public class ValidationException : VirtualizationException
    {
        public ValidationException(string message) : base(HttpStatusCode.BadRequest, message)
        {
        }
    }
}
