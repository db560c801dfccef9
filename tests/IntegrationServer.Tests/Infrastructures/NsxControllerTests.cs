/*
 * Drives the NSX-T endpoints of a registered VMware infrastructure: testing, storing, reading and
 * deleting the NSX-T settings, and posting and deleting threats for one machine. Each test starts
 * its own NSX-T host over HTTPS, which the API is told to trust. The test checks the machine's
 * tags on the NSX-T side through NsxTests.Tags, so the two test classes share the machine's BIOS
 * UUID.
 */
using System.Net;
using HostStandIns;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// NSX-T settings and threats of a VMware infrastructure through api/3.0/infrastructures/{id}/nsx and
/// .../{machine}/threats, against the NSX-T stand-in over HTTPS.
/// </summary>
public sealed class NsxControllerTests : IDisposable
{
    private const string BiosUuid = NsxTests.BiosUuid;
    private readonly InfrastructureApi _api = new();
    /// <summary>
    /// Port 0 takes any free port. The user, password and machine set here must match Settings()
    /// and NsxTests.Tags.
    /// </summary>
    private readonly WebApplication _nsx = StandInHost.Start("nsxt", 0, "--nsxt:user=nsx-admin", "--nsxt:password=Nsx-pass1", "--nsxt:https=true",
        $"--nsxt:vms={BiosUuid}");

    /// <summary>
    /// The NSX-T host serves HTTPS, so the API is pointed at it through Trust before any request.
    /// </summary>
    public NsxControllerTests() => _api.Trust(_nsx);

    public void Dispose()
    {
        _api.Dispose();
        // DisposeAsync is waited on synchronously because IDisposable.Dispose cannot be async.
        _nsx.DisposeAsync().AsTask().Wait();
    }

    private object Settings(string password = "Nsx-pass1") =>
        new { type = "NSX-T", address = InfrastructureApi.Address(_nsx), username = "nsx-admin", password };

    private string[] Tags() => NsxTests.Tags(InfrastructureApi.Address(_nsx));

    [Fact]
    public async Task SettingsAreTestedSetReadAndDeletedAndThreatsTagTheMachine()
    {
        var nsx = $"api/3.0/infrastructures/{await _api.AddVCenter()}";
        // A connection test reports its result as a body status, OK or InvalidCredentials, not as
        // the HTTP status.
        Assert.Equal("OK", (await _api.Json(HttpMethod.Post, $"{nsx}/nsx/testConnection", Settings())).Body.GetProperty("status").GetString());
        Assert.Equal("InvalidCredentials", (await _api.Json(HttpMethod.Post, $"{nsx}/nsx/testConnection", Settings("wrong"))).Body.GetProperty("status").GetString());

        Assert.Equal(HttpStatusCode.OK, (await _api.Json(HttpMethod.Put, $"{nsx}/nsx", Settings())).Status);
        var (_, stored) = await _api.Json(HttpMethod.Get, $"{nsx}/nsx");
        Assert.Equal(("NSX-T", "nsx-admin"), (stored.GetProperty("type").GetString(), stored.GetProperty("username").GetString()));

        // Posting the threat is retried until it returns 200, since it can be refused until the
        // newly stored settings can be used.
        Poll.Until(async () => (await _api.Json(HttpMethod.Post, $"{nsx}/{BiosUuid}/threats",
            new { type = "FILE", timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() })).Status == HttpStatusCode.OK);
        // A FILE threat shows up on the machine as the single tag scope|name built by
        // NsxTests.Tags.
        Poll.Until(() => Tags().SequenceEqual(new[] { "security|ANTI-VIRUS.VirusFound.threat=high" }));
        Assert.Equal(HttpStatusCode.OK, (await _api.Json(HttpMethod.Delete, $"{nsx}/{BiosUuid}/threats?type=FILE")).Status);
        Poll.Until(() => Tags().Length == 0);

        // After the settings are deleted, reading them is a 404, and threat calls fail with 400
        // because no security service is left for the infrastructure.
        Assert.Equal(HttpStatusCode.OK, (await _api.Json(HttpMethod.Delete, $"{nsx}/nsx")).Status);
        var (status, error) = await _api.Json(HttpMethod.Get, $"{nsx}/nsx");
        Assert.Equal((HttpStatusCode.NotFound, "VIRNSX_ConnectionNotFound"), (status, error.GetProperty("Code").GetString()));
        var (refused, threatError) = await _api.Json(HttpMethod.Delete, $"{nsx}/{BiosUuid}/threats?type=FILE");
        Assert.Equal((HttpStatusCode.BadRequest, "THREAT_SecurityServiceNotFound"), (refused, threatError.GetProperty("Code").GetString()));
    }
}
