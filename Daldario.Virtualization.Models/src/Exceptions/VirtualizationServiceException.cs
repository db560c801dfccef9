/*
 * Exception whose HTTP status the caller chooses, optionally wrapping an inner exception whose
 * messages are appended.
 */
using System;
using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    public class VirtualizationServiceException : VirtualizationException
    {
        public VirtualizationServiceException(HttpStatusCode httpStatus, string message, Exception innerException = null)
            : base(httpStatus, message, innerException)
        {
        }
    }
}
