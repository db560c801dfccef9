/*
 * Defines the Keystone client: Connect with login, password and domain, then read ConnectionStatus
 * and SessionCookie, re-check the connection, list projects and get the version.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OpenstackClient.Model;

namespace OpenstackClient.Interfaces
{
    public interface IKeystoneServiceClient : IDisposable
    {
        ConnectionStatusInfo ConnectionStatus { get; }

        string SessionCookie { get; }

        void Connect(string login, string password, string domain);

        /// <summary>
        /// Returns a bool result of the check.
        /// </summary>
        bool TestConnectionAndReconnectIfNeeded();

        Task<ProjectDetails[]> GetProjectsAsync(IDictionary<string, string> parameters = null);

        Task<string> GetVersionAsync();
    }
}
