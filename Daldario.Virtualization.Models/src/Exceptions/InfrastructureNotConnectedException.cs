/*
 * Signals, with HTTP 503 Service Unavailable, that the infrastructure with the given id is not
 * connected.
 */
using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    public class InfrastructureNotConnectedException : VirtualizationException
    {
        public InfrastructureNotConnectedException(string infrastructureId)
            : base(HttpStatusCode.ServiceUnavailable, $@"Infrastructure with id '{infrastructureId}' is currently not connected")
        { }
    }
}
