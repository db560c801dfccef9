/*
 * Holds the server's listening address, TLS, HTTP protocol and keep-alive settings.
 */
using System;
using System.Net.Security;
using System.Security.Authentication;
using Configuration.Settings;

namespace Configuration.Model
{
    public sealed class ServerConfigDataProvider : IServerConfigDataProvider
    {
        public string Address { get; set; }

        public string DebugCertificateThumbprint { get; set; }

        public DiagnosticSettings Diagnostic { get; set; }

        /// <summary>
        /// These are flags values; when not configured, they default to TLS 1.2 and TLS 1.3
        /// together.
        /// </summary>
        public SslProtocols AvailableServerSecurityProtocols { get; set; }

        public SslProtocols AvailableClientSecurityProtocols { get; set; }

        public HttpProtocolsSettings AvailableHttpProtocols { get; set; }

        /// <summary>
        /// As built by ConfigDataProvider, these arrays are never null: absent keys give empty
        /// arrays, and invalid suite names are left out.
        /// </summary>
        public TlsCipherSuite[] AvailableServerCipherSuites { get; set; }

        public TlsCipherSuite[] AvailableClientCipherSuites { get; set; }

        public TimeSpan KeepAliveTimeout { get; set; }
    }
}
