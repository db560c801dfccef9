/*
 * Adds endpoint lookup by service type, session cookie refresh from an unscoped cookie, and
 * service reconnection to IProjectClient.
 */
using System;
using System.Collections.Generic;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    public interface IProjectClientEx : IProjectClient, IDisposable
    {
        IReadOnlyDictionary<ServiceType, Endpoint[]> GetEndpoints();

        void UpdateProjectSessionCookie(string unscopedSessionCookie);

        void ReconnectServices();
    }
}
