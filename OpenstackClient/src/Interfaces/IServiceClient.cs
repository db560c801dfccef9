/*
 * Common contract for service clients: address, API version, region, last error, service type and
 * session cookie replacement.
 */
using System;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    public interface IServiceClient : IDisposable
    {
        Uri Address { get; }

        string ApiVersion { get; }

        string RegionId { get; }

        /// <summary>
        /// Last exception
        /// </summary>
        Exception LastError { get; }

        ServiceType ServiceType { get; }

        void UpdateSessionCookie(string sessionCookie);
    }
}
