/*
 * Starts a service test host with AdminProbeController's assembly and a fresh admin user, then
 * sends requests through its test server. The tests check the XML about response, Basic
 * authentication and the session cookie it sets, and the refusal of anonymous callers. They also
 * check bearer access tokens bound to the session's address, the per-request items set by
 * middleware, and the format of an error raised outside the controllers.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Xml.Linq;
using AspNet.WebApi.Core.Extension;
using Common;
using Daldario.VIIS.Authorization;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using HttpUtilities;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Mvc;
using Xunit;
using SessionUser = Daldario.VIIS.Authorization.Models.User;

namespace IntegrationServer.Tests.WebApi;

public sealed class WebApiTests : IDisposable
{
    private const string Password = "Pa55-word";
    /// <summary>
    /// Each test gets its own started host, since xUnit creates an instance per test, and Dispose
    /// releases it.
    /// </summary>
    private readonly ServiceTestHost _host = new ServiceTestHost(typeof(AdminProbeController).Assembly).Start();
    private readonly string _admin;

    /// <summary>
    /// AddAdmin returns the name of the admin it created with Password, which the Basic and bearer
    /// tests use.
    /// </summary>
    public WebApiTests() => _admin = _host.AddAdmin(Password);

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Each argument left null adds nothing to the request, so by default the caller is anonymous
    /// and sends no cookie.
    /// </summary>
    private Task<HttpResponseMessage> Get(string path, AuthenticationHeaderValue authorization = null, string cookie = null, string clientIp = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path) { Headers = { Authorization = authorization } };
        if (cookie != null)
        {
            request.Headers.Add("Cookie", cookie);
        }

        if (clientIp != null)
        {
            // Sets the address the service takes as the caller's; the bearer test expects the
            // token's address to be checked against it.
            request.Headers.Add("X-Forwarded-For", clientIp);
        }

        // Each call uses a new client, so a cookie reaches the server only when it is passed in.
        return _host.Server.CreateClient().SendAsync(request);
    }

    [Fact]
    public async Task AboutAnswersAnAnonymousCallerNameVersionAndApisInXml()
    {
        var response = await Get("api/about");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/xml", response.Content.Headers.ContentType!.MediaType);
        var about = XDocument.Parse(await response.Content.ReadAsStringAsync()).Root!;
        Assert.Equal("about", about.Name.LocalName);
        Assert.Equal("Daldario Virtual Infrastructure Integration Server", (string)about.Attribute("name"));
        Assert.Equal(Utils.GetProductVersion().ToString(), (string)about.Attribute("version"));
        // The about document lists each supported API version with its location, in this order.
        Assert.Equal(["1.0:/api/1.0", "2.0:/api/2.0", "3.0:/api/3.0"],
            about.Elements("supportedApi").Select(api => $"{api.Attribute("version")!.Value}:{api.Attribute("location")!.Value}"));
    }

    [Fact]
    public async Task BasicAuthenticatesAKnownUserIntoASessionAndRefusesAWrongPassword()
    {
        var response = await Get("api/1.0/probe", HttpUtils.GetBasicAuthHeader(_admin, Password));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(_admin, await response.Content.ReadAsStringAsync());

        // The session cookie that Basic set authenticates the next request on its own.
        var sessionCookie = response.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
        // Only the name=value part before the first semicolon is sent back as the Cookie header.
        Assert.StartsWith("SESSION_ID=", sessionCookie);
        Assert.Equal(_admin, await (await Get("api/1.0/probe", cookie: sessionCookie)).Content.ReadAsStringAsync());

        var wrong = await Get("api/1.0/probe", HttpUtils.GetBasicAuthHeader(_admin, "wrong"));
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // A failed Basic login sets no session cookie.
        Assert.False(wrong.Headers.Contains("Set-Cookie"));
    }

    [Fact]
    public async Task AGuestIsRefusedWhatOnlyAnAdminMayReach()
    {
        var v1 = await Get("api/1.0/probe");
        Assert.Equal(HttpStatusCode.Unauthorized, v1.StatusCode);
        // The V1 refusal names Basic in WWW-Authenticate; for V3 only the status is checked.
        Assert.Contains("Basic", v1.Headers.WwwAuthenticate.Select(header => header.Scheme));
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("api/3.0/probe")).StatusCode);
    }

    [Fact]
    public async Task AccessTokenAuthenticatesItsSessionsUserFromTheSessionsAddressOnly()
    {
        var tokens = _host.Get<ISessionTokenService>()
            .CreateSessionTokens(new SessionUser { Name = _admin, Ip = "10.1.2.3" });
        var bearer = new AuthenticationHeaderValue("Bearer", tokens.AccessToken.Value);

        var response = await Get("api/3.0/probe", bearer, clientIp: "10.1.2.3");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(_admin, await response.Content.ReadAsStringAsync());
        // The same access token sent from another address is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("api/3.0/probe", bearer, clientIp: "10.9.9.9")).StatusCode);
        var refreshAsAccess = new AuthenticationHeaderValue("Bearer", tokens.RefreshToken.Value);
        // A refresh token is not accepted in place of an access token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Get("api/3.0/probe", refreshAsAccess, clientIp: "10.1.2.3")).StatusCode);
    }

    [Fact]
    public async Task EachRequestGetsItsIdAndClientIpOnceFromTheMiddlewareOfItsFormat()
    {
        // Each case is a path, its expected status and whether that path is served as JSON. The V3
        // probe refuses the anonymous caller with 401, while about answers 200.
        foreach (var (path, status, isJson) in new[] { ("/api/3.0/probe", 401, true), ("/api/about", 200, false) })
        {
            // Sending an HttpContext rather than an HttpRequestMessage lets the test read the
            // Items that middleware set.
            var context = await _host.Server.SendAsync(c =>
            {
                c.Request.Path = path;
                c.Connection.RemoteIpAddress = IPAddress.Parse("10.1.2.3");
            });

            Assert.Equal(status, context.Response.StatusCode);
            Assert.Equal(context.TraceIdentifier, context.Items["requestId"]);
            Assert.Equal("10.1.2.3", context.Items["clientIp"]);
            // IgnoreSessionCookie is expected only on the JSON path.
            Assert.Equal(isJson, context.Items.ContainsKey("IgnoreSessionCookie"));
        }

        // A fault outside the controllers (credentials that are not base64) is answered in the request's format.
        var broken = await Get("api/about", new AuthenticationHeaderValue("Basic", "not base64!"));
        // The malformed Basic header fails with 500, yet the body still comes back as XML, like
        // the about route's answers.
        Assert.Equal(HttpStatusCode.InternalServerError, broken.StatusCode);
        Assert.Equal("application/xml", broken.Content.Headers.ContentType!.MediaType);
    }
}

/// <summary>
/// An Admin-only endpoint of each API version, as the service's controllers have (webapi holds none).
/// </summary>
public sealed class AdminProbeController : ApiControllerBase
{
    /// <summary>
    /// Both probes return the authenticated name. V1 is guarded by the XML attribute with the V1
    /// policy, and V3 by the JSON attribute with the V3 policy.
    /// </summary>
    [HttpGet("api/1.0/probe")]
    [Daldario.VIIS.Authorization.Xml.AuthorizeRoles(AuthPolicies.V1Auth, RoleNames.AdminRole)]
    public string GetV1() => User.Identity!.Name;

    [HttpGet("api/3.0/probe")]
    [Daldario.VIIS.Authorization.Json.AuthorizeRoles(AuthPolicies.V3Auth, RoleNames.AdminRole)]
    public string GetV3() => User.Identity!.Name;
}
