/*
 * Runs the infrastructure register through its HTTP endpoints against a vCenter host: the current
 * api/3.0 JSON routes and the older api/1.0 XML routes. Each test gets a fresh InfrastructureApi
 * from the field initialiser and releases it in Dispose, so every test starts with an empty
 * register. Connection state comes back per side, as an admin (deploy) status and a readOnly
 * (balancing) status, which Statuses pairs up for comparison.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// The infrastructure register of api/3.0/infrastructures and api/1.0/virtualization against the
/// vCenter stand-in.
/// </summary>
public sealed class InfrastructureRegisterTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own API and register; the
    /// empty-list assertions depend on that.
    /// </summary>
    private readonly InfrastructureApi _api = new();

    public void Dispose() => _api.Dispose();

    [Fact]
    public async Task AnInfrastructureIsAddedConnectedListedUpdatedAndDeleted()
    {
        var id = await _api.AddVCenter();
        var (_, infrastructure) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}");
        // One tuple comparison checks the type, the address and the admin account name together,
        // and the failure message shows all three.
        Assert.Equal(("VMWARE", _api.VCenterAddress, InfrastructureApi.User), (infrastructure.GetProperty("type").GetString(),
            infrastructure.GetProperty("address").GetString(), infrastructure.GetProperty("accounts").GetProperty("admin").GetProperty("name").GetString()));
        var (_, list) = await _api.Json(HttpMethod.Get, "api/3.0/infrastructures");
        // Single() also proves that the add created exactly one entry.
        Assert.Equal(id, list.GetProperty("infrastructures").EnumerateArray().Single().GetProperty("infrastructureId").GetString());

        var (duplicate, error) = await _api.Json(HttpMethod.Post, "api/3.0/infrastructures", _api.VCenterDto());
        // Posting the same vCenter settings a second time is refused with 409 and this error code,
        // not stored twice.
        Assert.Equal((HttpStatusCode.Conflict, "VIRINF_InfrastuctureAlreadyExists"), (duplicate, error.GetProperty("Code").GetString()));

        // An update with a new admin password only: the deploy side reconnects with it and is refused; the
        // balancing side keeps its stored account and connects again.
        var (updated, changed) = await _api.Json(HttpMethod.Put, $"api/3.0/infrastructures/{id}", _api.VCenterDto("wrong"));
        Assert.Equal((HttpStatusCode.OK, id), (updated, changed.GetProperty("infrastructureId").GetString()));
        // The statuses are polled because the reconnect after the update need not have finished by
        // the first read.
        Poll.Until(async () => Statuses((await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}")).Body) == ("DISCONNECTED", "CONNECTED"));

        Assert.Equal(HttpStatusCode.OK, (await _api.Json(HttpMethod.Delete, $"api/3.0/infrastructures/{id}")).Status);
        var (gone, notFound) = await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}");
        Assert.Equal((HttpStatusCode.NotFound, "VIRINF_InfrastructureNotFound"), (gone, notFound.GetProperty("Code").GetString()));
        // Once the entry is deleted, the list must be empty again, which also shows that the
        // delete removed the record from the list.
        Assert.Equal(0, (await _api.Json(HttpMethod.Get, "api/3.0/infrastructures")).Body.GetProperty("infrastructures").GetArrayLength());
    }

    [Fact]
    public async Task TheV1ApiAddsAndListsInXml()
    {
        // The v1 API takes an XML infrastructure element with the type as an attribute and the
        // address and credentials as child elements.
        var (status, added) = await _api.Xml(HttpMethod.Post, "api/1.0/virtualization/infrastructures",
            $"<infrastructure type=\"VMWARE\"><address>{_api.VCenterAddress}</address><username>{InfrastructureApi.User}</username>" +
            $"<password>{InfrastructureApi.Password}</password></infrastructure>");
        Assert.Equal(HttpStatusCode.OK, status);
        // The new id is read from the id attribute of the returned element.
        var id = (string)added.Attribute("id");

        // Single() fails if the id is missing or listed twice; the poll waits until that entry
        // reports CONNECTED.
        Poll.Until(async () => (string)(await _api.Xml(HttpMethod.Get, "api/1.0/virtualization/infrastructures")).Body
            .Elements("infrastructure").Single(item => (string)item.Attribute("id") == id).Element("connectionStatus") == "CONNECTED");
        // Body.Value joins all the text of the XML answer, so this only checks that VMWARE appears
        // somewhere in the types list.
        Assert.Contains("VMWARE", (await _api.Xml(HttpMethod.Get, "api/1.0/virtualization/infrastructureTypes")).Body.Value);
    }

    [Fact]
    public async Task TheV1UpdateChangesTheAccountOfBothSides()
    {
        // A null id leaves out the id attribute, so the same helper builds both the add body and
        // the update body.
        string Body(string id, string user) => $"<infrastructure {(id == null ? "" : $"id=\"{id}\" ")}type=\"VMWARE\"><address>{_api.VCenterAddress}</address>" +
            $"<username>{user}</username><password>{InfrastructureApi.Password}</password></infrastructure>";
        var (_, added) = await _api.Xml(HttpMethod.Post, "api/1.0/virtualization/infrastructures", Body(null, InfrastructureApi.User));
        var id = (string)added.Attribute("id");

        // The v1 update is a PUT to the collection URL; the id attribute in the body picks the
        // entry.
        var (status, updated) = await _api.Xml(HttpMethod.Put, "api/1.0/virtualization/infrastructures", Body(id, "other@vsphere.local"));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("other@vsphere.local", (string)updated.Element("username"));
        var accounts = (await _api.Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}")).Body.GetProperty("accounts");
        // The v1 form has a single username, and the v3 view shows it stored on both the admin and
        // the readOnly account.
        Assert.Equal(("other@vsphere.local", "other@vsphere.local"),
            (accounts.GetProperty("admin").GetProperty("name").GetString(), accounts.GetProperty("readOnly").GetProperty("name").GetString()));
    }

    [Fact]
    public async Task TestConnectionReportsBothSidesAndAWrongPassword()
    {
        var (status, tested) = await _api.Json(HttpMethod.Post, "api/3.0/infrastructures/testConnection", _api.VCenterDto());
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(("CONNECTED", "CONNECTED"), Statuses(tested));
        // A connection test registers nothing, so the list stays empty.
        Assert.Equal(0, (await _api.Json(HttpMethod.Get, "api/3.0/infrastructures")).Body.GetProperty("infrastructures").GetArrayLength());

        var (_, refused) = await _api.Json(HttpMethod.Post, "api/3.0/infrastructures/testConnection", _api.VCenterDto("wrong"));
        // With a wrong password the two sides report differently: admin ends DISCONNECTED, while
        // readOnly stays CONNECTING and carries ACCESS_DENIED as its error.
        Assert.Equal(("DISCONNECTED", "CONNECTING"), Statuses(refused));
        Assert.Equal("ACCESS_DENIED", refused.GetProperty("connectionInfo").GetProperty("readOnly").GetProperty("connectionError").GetString());
    }

    /// <summary>
    /// Reads connectionInfo.admin.status and connectionInfo.readOnly.status, in that order. It
    /// works on both an infrastructure GET body and a testConnection result, since both carry
    /// connectionInfo.
    /// </summary>
    private static (string, string) Statuses(JsonElement infrastructure)
    {
        var connection = infrastructure.GetProperty("connectionInfo");
        return (connection.GetProperty("admin").GetProperty("status").GetString(), connection.GetProperty("readOnly").GetProperty("status").GetString());
    }
}
