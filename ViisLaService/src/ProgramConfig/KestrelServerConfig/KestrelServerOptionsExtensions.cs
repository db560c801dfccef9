/*
 * Configures the Kestrel server from services resolved through the options' ApplicationServices.
 * The extensions import start settings, set HTTPS defaults for TLS protocols and optional cipher
 * suites, bind one HTTPS listener with a certificate and HTTP protocol set, and set the keep-alive
 * timeout. Each extension returns the same options instance, so the calls chain. The certificate
 * passed to ConfigureHttps is built by LoadCertificate from the base64 body and private key that
 * the certificate provider supplies.
 */
using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Common;
using Common.ErrorHandling;
using Configuration;
using Configuration.Model;
using Configuration.Settings;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.DependencyInjection;
using TreeStorage.Interfaces.CertificateProvider;
using webapi.SettingsConfiguration;

namespace ViisLaService.ProgramConfig.KestrelServerConfig;

public static class KestrelServerOptionsExtensions
{
    /// <summary>
    /// Resolves the settings configurator and runs its start-settings import, then returns the
    /// options unchanged; GetRequiredService throws if the configurator is not registered.
    /// </summary>
    public static KestrelServerOptions ImportStartSettings(this KestrelServerOptions kestrelServerOptions)
    {
        var applicationServices = kestrelServerOptions.ApplicationServices;
        var viisSettingsConfigurator = applicationServices.GetRequiredService<IViisSettingsConfigurator>();
        viisSettingsConfigurator.ImportStartSettings();
        return kestrelServerOptions;
    }

    public static KestrelServerOptions ConfigureSslOptions(this KestrelServerOptions kestrelServerOptions)
    {
        var applicationServices = kestrelServerOptions.ApplicationServices;
        var configDataProvider = applicationServices.GetRequiredService<IConfigDataProvider>();
        // These defaults apply to every HTTPS endpoint, including those added later by
        // ConfigureHttps.
        kestrelServerOptions.ConfigureHttpsDefaults(configureOptions =>
        {
            // The allowed TLS versions are copied as-is from the server configuration.
            configureOptions.SslProtocols = configDataProvider.Server.AvailableServerSecurityProtocols;
            // A cipher policy is set only when suites are configured; otherwise the platform
            // default applies.
            if (configDataProvider.Server.AvailableServerCipherSuites?.Any() == true)
            {
                // OnAuthenticate runs for each incoming connection before its TLS handshake, so it
                // can set the cipher suites allowed for that handshake.
                configureOptions.OnAuthenticate = (ConnectionContext context, SslServerAuthenticationOptions sslOptions)
                    =>
                {
                    // A new policy is built on every handshake from the current configured suites.
                    var cipherSuitesPolicy = new CipherSuitesPolicy(configDataProvider.Server.AvailableServerCipherSuites);
                    sslOptions.CipherSuitesPolicy = cipherSuitesPolicy;
                };
            }
        });

        return kestrelServerOptions;
    }

    public static KestrelServerOptions ConfigureHttps(
        this KestrelServerOptions kestrelServerOptions,
        X509Certificate2 certificate,
        ViisAddressesConfiguration viisAddressesConfiguration)
    {
        var applicationServices = kestrelServerOptions.ApplicationServices;
        var configDataProvider = applicationServices.GetRequiredService<IConfigDataProvider>();

        // The IP address to bind is resolved by the addresses configuration, while the port is
        // read separately from its Address URI.
        var ipAddress = viisAddressesConfiguration.GetTargetListenAddress();

        // Listens on a single address and port taken from Server:Address; the port comes from the
        // URI, so a URI without a port uses the scheme default.
        kestrelServerOptions.Listen(ipAddress, viisAddressesConfiguration.Address.Port,
            listenOptions =>
            {
                // The configured protocol setting is mapped to Kestrel's enum; an unmapped value
                // throws here and stops the endpoint setup.
                listenOptions.Protocols = ToKestelHttpProtocols(configDataProvider.Server.AvailableHttpProtocols);
                // The given certificate is used for this endpoint, and the HTTPS defaults set in
                // ConfigureSslOptions supply the protocols and cipher policy.
                listenOptions.UseHttps(certificate);
            });
        return kestrelServerOptions;
    }

    public static KestrelServerOptions ConfigureKeepAliveTimeout(this KestrelServerOptions kestrelServerOptions)
    {
        var applicationServices = kestrelServerOptions.ApplicationServices;
        var configDataProvider = applicationServices.GetRequiredService<IConfigDataProvider>();

        // The idle time allowed on a keep-alive connection is taken directly from the server
        // configuration.
        kestrelServerOptions.Limits.KeepAliveTimeout = configDataProvider.Server.KeepAliveTimeout;
        return kestrelServerOptions;
    }

    private static HttpProtocols ToKestelHttpProtocols(HttpProtocolsSettings httpProtocolsSettings)
    {
        // Each setting maps one-to-one to the Kestrel value of the same name, for example
        // Http1AndHttp2 to HttpProtocols.Http1AndHttp2.
        switch (httpProtocolsSettings)
        {
            case HttpProtocolsSettings.None:
                return HttpProtocols.None;
            case HttpProtocolsSettings.Http1:
                return HttpProtocols.Http1;
            case HttpProtocolsSettings.Http2:
                return HttpProtocols.Http2;
            case HttpProtocolsSettings.Http3:
                return HttpProtocols.Http3;
            case HttpProtocolsSettings.Http1AndHttp2:
                return HttpProtocols.Http1AndHttp2;
            case HttpProtocolsSettings.Http1AndHttp2AndHttp3:
                return HttpProtocols.Http1AndHttp2AndHttp3;
        }

        // Any value outside the listed cases stops startup.
        throw new ArgumentException($"Unknown http protocol '{httpProtocolsSettings}'");
    }

    /// <summary>
    /// Builds the server certificate from the LocalAccess certificate data held by the certificate
    /// provider.
    /// </summary>
    public static X509Certificate2 LoadCertificate(this KestrelServerOptions kestrelServerOptions)
    {
        return LoadProductionCertificate(kestrelServerOptions);
    }

    private static X509Certificate2 LoadProductionCertificate(KestrelServerOptions options)
    {
        var certificateProvider = options.ApplicationServices.GetRequiredService<IDerCertificateProvider>();
        // The body and private key are fetched separately as base64 text for the same LocalAccess
        // certificate type.
        var certificateBodyBase64 = certificateProvider.GetCertificateBodyInBase64(CertificateType.LocalAccess);
        var privateKeyBase64 = certificateProvider.GetCertificatePrivateKeyInBase64(CertificateType.LocalAccess);

        // Both base64 values are wrapped as PEM text because CreateFromPem takes the certificate
        // and its key in that form and pairs them.
        var certificatePem = CertificateHelper.CertificateUtils.CreateBodyPem(certificateBodyBase64);
        var privateKeyPem = CertificateHelper.CertificateUtils.CreatePrivateKeyPem(privateKeyBase64);

        // The certificate is re-imported from PFX bytes so the returned object owns its private
        // key after the temporary one is disposed.
        using (var x509 = X509Certificate2.CreateFromPem(certificatePem, privateKeyPem))
        {
            // Exporting to PFX and loading those bytes gives a certificate that carries the
            // private key inside its own data.
            return new X509Certificate2(x509.Export(X509ContentType.Pfx));
        }
    }

    private static X509Certificate2 LoadDebugCertificate(string thumbprint)
    {
        // Opening the store without a name uses the LocalMachine personal store, read-only, so
        // nothing in it is changed.
        using (var certStore = new X509Store(StoreLocation.LocalMachine))
        {
            certStore.Open(OpenFlags.ReadOnly);

            // The last argument is false, so expired or untrusted certificates still match the
            // thumbprint.
            var certCollection = certStore.Certificates.Find(
                X509FindType.FindByThumbprint,
                thumbprint,
                false);

            // Exactly one match is required; a missing or duplicated thumbprint fails the
            // invariant.
            Invariant.IsTrue(certCollection.Count == 1, "Certificate not found by thumbprint");

            return certCollection[0];
        }
    }
}
