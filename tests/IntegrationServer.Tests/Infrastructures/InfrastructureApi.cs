using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using CertificateHelper;
using CertificateHelper.Models;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using HostStandIns;
using HttpUtilities;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SessionUser = Daldario.VIIS.Authorization.Models.User;

namespace IntegrationServer.Tests.Infrastructures;

/// <summary>
/// The service (ServiceTestHost) with an Admin user and its bearer token, and the vCenter stand-in as the
/// hypervisor, whose certificate is trusted by a rule in the program's SSL rules.
/// </summary>
public sealed class InfrastructureApi : IDisposable
{
    public const string User = "administrator@vsphere.local", Password = "Vc-pass1";
    private const string ClientIp = "10.1.2.3";
    private readonly string _admin;
    private readonly AuthenticationHeaderValue _bearer;

    public InfrastructureApi()
    {
        VCenter = StandInHost.Start("vcenter", 0, $"--vcenter:user={User}", $"--vcenter:password={Password}", "--vcenter:https=true");
        Host = new ServiceTestHost
        {
            Settings = { ["Behaviours:HypervisorsWithUpdatesSupportedPollIntervalSeconds"] = "1", ["Behaviours:InfrastructuresReconnectIntervalSeconds"] = "1" }
        }.Start();
        Trust(VCenter);
        _admin = Host.AddAdmin("Pa55-word");
        _bearer = new AuthenticationHeaderValue("Bearer", Get<ISessionTokenService>()
            .CreateSessionTokens(new SessionUser { Name = _admin, Ip = ClientIp }).AccessToken.Value);
    }

    public WebApplication VCenter { get; }

    public static string Address(WebApplication standIn) => $"127.0.0.1:{new Uri(StandInHost.Address(standIn)).Port}";

    /// <summary>
    /// Accepts the certificate of an HTTPS stand-in as the user would: a rule for its address.
    /// </summary>
    public void Trust(WebApplication standIn) =>
        Get<SslRulesManager>().SetRule(new SslRule(Address(standIn), standIn.Services.GetRequiredService<X509Certificate2>().Thumbprint));

    public string VCenterAddress => Address(VCenter);

    public ServiceTestHost Host { get; }

    public string Folder => Host.Folder;

    public T Get<T>() => Host.Get<T>();

    /// <summary>
    /// A V3 (JSON, bearer) call; the answer's body, if any, parsed.
    /// </summary>
    public async Task<(HttpStatusCode Status, JsonElement Body)> Json(HttpMethod method, string path, object body = null)
    {
        var request = new HttpRequestMessage(method, path) { Headers = { Authorization = _bearer } };
        request.Headers.Add("X-Forwarded-For", ClientIp);
        if (body != null)
        {
            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        }

        var response = await Host.Server.CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone());
    }

    /// <summary>
    /// A V1 (XML, Basic) call.
    /// </summary>
    public async Task<(HttpStatusCode Status, XElement Body)> Xml(HttpMethod method, string path, string body = null)
    {
        var request = new HttpRequestMessage(method, path) { Headers = { Authorization = HttpUtils.GetBasicAuthHeader(_admin, "Pa55-word") } };
        if (body != null)
        {
            request.Content = new StringContent(body, Encoding.UTF8, "application/xml");
        }

        var response = await Host.Server.CreateClient().SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? null : XDocument.Parse(text).Root);
    }

    /// <summary>
    /// The V3 body of an infrastructure on the vCenter stand-in.
    /// </summary>
    public object VCenterDto(string password = Password) => new
    {
        type = "VMWARE", address = VCenterAddress,
        accounts = new { admin = new { name = User, password = Convert.ToBase64String(Encoding.UTF8.GetBytes(password)) } }
    };

    /// <summary>
    /// Adds the vCenter stand-in and waits until both its connections are open.
    /// </summary>
    public async Task<string> AddVCenter()
    {
        var (status, body) = await Json(HttpMethod.Post, "api/3.0/infrastructures", VCenterDto());
        Assert.Equal(HttpStatusCode.OK, status);
        var id = body.GetProperty("infrastructureId").GetString();
        Poll.Until(async () =>
        {
            var connection = (await Json(HttpMethod.Get, $"api/3.0/infrastructures/{id}")).Body.GetProperty("connectionInfo");
            return connection.GetProperty("admin").GetProperty("status").GetString() == "CONNECTED" &&
                   connection.GetProperty("readOnly").GetProperty("status").GetString() == "CONNECTED";
        });
        return id;
    }

    public void Dispose()
    {
        Host.Dispose();
        VCenter.DisposeAsync().AsTask().Wait();
    }
}
