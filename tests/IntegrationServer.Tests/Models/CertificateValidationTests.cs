/*
 * Starts an HTTPS server whose certificate is signed by a CA the platform does not trust, and
 * checks the shared HTTP client factory against it. The validator first rejects the server with
 * PartialChain as its only error. Once a rule for the host and the certificate's thumbprint is
 * stored, the validator accepts it, and the stored rule is still there when a new rules manager
 * reads the same database.
 */
using System.Net;
using CertificateGeneratorLib;
using CertificateHelper;
using CertificateHelper.Enums;
using CertificateHelper.Models;
using Daldario.VIIS.Logging;
using IntegrationServer.Tests.Persistence;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IntegrationServer.Tests.Models;

public class CertificateValidationTests
{
    [Fact]
    public async Task ServerCertificateIsAcceptedOnlyWhenAStoredRuleTrustsIt()
    {
        using var ca = CertificateGenerator.GenerateCaCertificate(2048);
        // The server certificate is issued by the newly generated CA, which is never installed
        // anywhere, so chain building cannot complete.
        using var serverCertificate = CertificateGenerator.GenerateSvmCertificate(ca, 2048);
        var builder = WebApplication.CreateBuilder();
        // Port 0 lets Kestrel pick a free loopback port, which is read back from
        // IServerAddressesFeature after StartAsync.
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, 0, l => l.UseHttps(serverCertificate)));
        await using var server = builder.Build();
        server.MapGet("/", () => "hello");
        await server.StartAsync();
        var address = new Uri(server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.Single());

        using var database = new TestDatabase();
        var logger = ComponentLogger.CreateEmptyLogger();
        var rules = new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(database.SessionFactory).GetOrCreateSubStorage("Certificates"), logger);
        var validator = new CertificateValidator(rules, logger);
        // Clients made by HttpClientHandlerFactory.Create use this validator, which in turn reads
        // the rules manager above.
        HttpClientHandlerFactory.Initialize(validator, TestDatabase.Settings(), logger);

        using (var client = new HttpClient(HttpClientHandlerFactory.Create()))
        {
            // With no rule stored, the TLS handshake is refused and GetStringAsync throws
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => client.GetStringAsync(address));
        }

        var info = validator.GetCertificateValidationInfo(address);
        var result = new CertificateValidationInfoParser(new CertificateValidationRulesProvider())
            .GetValidationResult(validator.ValidateCertificate(address, info), address, info);
        Assert.False(result.IsAccepted);
        // The only error is the incomplete chain, and there are no warnings, so a rule for this
        // host and thumbprint is enough to accept the server.
        Assert.Equal(new[] { CertificateValidationStatus.PartialChain }, result.ValidationErrors);
        Assert.Empty(result.ValidationWarnings);

        // The rule pairs the host with the certificate's thumbprint.
        rules.SetRule(new SslRule(address.Host, serverCertificate.Thumbprint));

        using (var client = new HttpClient(HttpClientHandlerFactory.Create()))
        {
            // A new client after the rule is stored gets through and reads the endpoint's body.
            Assert.Equal("hello", await client.GetStringAsync(address));
        }

        // A new manager over the same database sees exactly one rule, which shows that SetRule
        // wrote it to storage.
        Assert.Single(new SslRulesManager(
            new global::Persistence.NHibernateDatabase.TreeStorage.TreeStorage(database.SessionFactory).GetOrCreateSubStorage("Certificates"), logger).Rules);
    }
}
