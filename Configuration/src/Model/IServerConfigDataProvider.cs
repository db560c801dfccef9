using System;
using System.Net.Security;
using System.Security.Authentication;
using Configuration.Settings;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for server configuration.
    /// </summary>
    public interface IServerConfigDataProvider
    {
        /// <summary>
        /// Gets or sets server address.
        /// If <see cref="Address" /> equals "127.0.0.1:14000" then KSVA will listen only loopback.
        /// If <see cref="Address" /> equals "0.0.0.0:14000" or "[::]:14000" or "ANY:14000" then KSVA will listen any adresses.
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// Gets or sets debug certificate thumbprint.
        /// If the value is empty then KSVA will use self-signed certificate.
        /// Otherwise KSVA will use a certificate from the computer certificate store (X509Store.LocalMachine location).
        /// To find thumbprint using Windows MMC:
        ///     - Domain classification does not affect whether you can manage certificates from the MMC snap-in.
        ///     - On a Windows-based computer, click Start, click Run, type mmc.exe, and then click OK.
        ///     - On the File menu, click Add/Remove Snap-in.
        ///     - In the Add or Remove Snap-ins dialog box, click Add, and then click Certificates.
        ///     - Select the computer account and then the local computer.
        ///     - Click Finish and then OK.
        ///     - Click to expand the Certificates (Local Computer) item in the left pane of the console.
        ///     - Click to expand the Personal item in the left pane of the console.
        ///     - Click Certificates.
        ///     - In the right pane, right-click the certificate that is used for secure server authentication,
        ///       click Properties, click the Details tab, and then click to view the thumbprint of the certificate.
        /// </summary>
        string DebugCertificateThumbprint { get; set; }

        /// <summary>
        /// Gets or sets diagnostic settings.
        /// </summary>
        DiagnosticSettings Diagnostic { get; set; }

        /// <summary>
        /// Gets or sets available security protocols that we want to use for ssl/tls connections from the server side.
        /// </summary>
        SslProtocols AvailableServerSecurityProtocols { get; set; }

        /// <summary>
        /// Gets or sets available security protocols that we want to use for ssl/tls connections from the client side.
        /// </summary>
        SslProtocols AvailableClientSecurityProtocols { get; set; }

        /// <summary>
        /// Gets or sets available Http protocols that we want to use for http/https connections from the server side.
        /// </summary>
        HttpProtocolsSettings AvailableHttpProtocols { get; set; }

        /// <summary>
        /// Gets or sets available tls cipher suites that we want to use for ssl/tls connections from the server side.
        /// </summary>
        TlsCipherSuite[] AvailableServerCipherSuites { get; set; }

        /// <summary>
        /// Gets or sets available tls cipher suites that we want to use for ssl/tls connections from the client side.
        /// </summary>
        TlsCipherSuite[] AvailableClientCipherSuites { get; set; }

        /// <summary>
        /// Gets or sets KA Service KW keep alive timeout.
        /// </summary>
        TimeSpan KeepAliveTimeout { get; set; }
    }
}
