/*
 * Sends blocking requests to the Proxmox JSON API and unwraps the "data" envelope into typed
 * results. Each public call goes through PerformHttpRequest<T>, which sends with the stored ticket
 * cookie and, on a 401, logs in once via RenewAuthenticationTicket and repeats the request. Login
 * posts the credentials without auth headers, rejects users lacking the audit privileges, and then
 * stores the ticket and CSRF token that later requests reuse. A 403 becomes
 * ProxmoxNoPermissionsException, and any other non-success status throws from
 * EnsureSuccessStatusCode.
 */
using CertificateHelper;
using Common.Proxmox;
using HttpUtilities;
using Daldario.Virtualization.Proxmox.Dto;
using Daldario.VIIS.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Daldario.VIIS.Serialization;

namespace Daldario.Virtualization.Proxmox;

public sealed class HttpProxmoxClient : IProxmoxClient
{
    /// <summary>
    /// Prepended to every path, so "/nodes" is requested as "/api2/json/nodes" relative to
    /// BaseAddress.
    /// </summary>
    private const string ApiUriPrefix = "/api2/json";

    private static readonly ISerializer _serializer = new JsonSerializer(null);

    private readonly IComponentLogger _logger;
    private readonly HttpClient _httpClient;
    private readonly string _username;
    private readonly string _password;
    /// <summary>
    /// Both stay null until the first successful login and are replaced on each renewal, so
    /// requests before that send the cookie with an empty value.
    /// </summary>
    private string? _authCookie;
    private string? _csrfPreventionToken;

    public HttpProxmoxClient(string address, string username, string password, IComponentLogger parentLogger)
    {
        _username = username;
        _password = password;
        _logger = parentLogger.CreateChildLogger(GetType());

        var httpClientHandler = HttpClientHandlerFactory.Create();
        // Proxmox will change the authentication ticket for the same user on each authentication request,
        // so authentication cookie must be passed manually via a request header.
        httpClientHandler.UseCookies = false;

        // Until the HttpClient is built nothing else owns this handler chain, which is why the
        // catch below disposes it before rethrowing.
        HttpMessageHandler clientHandler = new LoggingMessageHandler(_logger,
                new ProxmoxSensitiveDataRemover(),
                httpClientHandler);
        try
        {
            _httpClient = new HttpClient(HttpUtils.CreateMessageHandlerPipeline(clientHandler, Enumerable.Empty<MessageProcessingHandler>()))
            {
                BaseAddress = new Uri("https://" + address)
            };
        }
        catch
        {
            clientHandler.Dispose();
            throw;
        }
    }

    public T Get<T>(string path)
    {
        return PerformHttpRequest<T>(HttpMethod.Get, path, null);
    }

    /// <summary>
    /// Any method, with the parameters in the path's query string.
    /// </summary>
    public T Send<T>(HttpMethod method, string path)
    {
        return PerformHttpRequest<T>(method, path, null);
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }

    /// <summary>
    /// Sends once and retries at most once: after a 401 the ticket is renewed and the request
    /// repeated, but the switch does not look at the second reply, so a second 401 or a 403 then
    /// surfaces from EnsureSuccessStatusCode as HttpRequestException.
    /// </summary>
    private T PerformHttpRequest<T>(HttpMethod method, string path, HttpContent? content)
    {
        T result;
        HttpResponseMessage responseMessage = PerformHttpRequest(method, path, content, true);
        switch (responseMessage.StatusCode)
        {
            case HttpStatusCode.Unauthorized:
                RenewAuthenticationTicket();
                responseMessage = PerformHttpRequest(method, path, content, true);
                break;
            case HttpStatusCode.Forbidden:
                throw new ProxmoxNoPermissionsException(responseMessage,
                    "No permissions to access the specified resource");
        }

        responseMessage.EnsureSuccessStatusCode();
        result = ReadProxmoxResponse<T>(responseMessage);

        return result;
    }

    /// <summary>
    /// Posts the credentials to /access/ticket without auth headers, since no valid ticket exists
    /// yet. Only a 401 is treated as bad credentials, and any other status goes straight to
    /// ReadProxmoxResponse.
    /// </summary>
    private void RenewAuthenticationTicket()
    {
        _logger.Info("Trying to accquire a new authentication ticket...");

        var loginRequestContent = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "username", _username },
            { "password", _password },
        });
        var responseMessage = PerformHttpRequest(HttpMethod.Post, "/access/ticket", loginRequestContent, false);
        if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
        {
            throw new ProxmoxAuthenticationException(responseMessage, "Failed to authorize on the Proxmox server");
        }

        ApiTicketDto ticket = ReadProxmoxResponse<ApiTicketDto>(responseMessage);
        // Privileges are checked before the new ticket is stored, so a user lacking them leaves
        // the previous ticket and token in place.
        CheckPermissions(ticket.Capabilities);

        _authCookie = ticket.Ticket;
        _csrfPreventionToken = ticket.CsrfPreventionToken;
    }

    /// <summary>
    /// Returns the raw response without checking its status. The request message is disposed when
    /// this method returns, while the response is handed to the caller.
    /// </summary>
    private HttpResponseMessage PerformHttpRequest(HttpMethod method, string path, HttpContent? content, bool includeAuthenticationHeaders)
    {
        _logger.Debug(
            $"Performing an HTTP request with method='{method}' on path='{path}' and includeAuthenticationHeaders='{includeAuthenticationHeaders}'...");

        using var request = new HttpRequestMessage(method, ApiUriPrefix + path);
        request.Content = content;
        if (includeAuthenticationHeaders)
        {
            request.Headers.Add("Cookie", "PVEAuthCookie=" + _authCookie);
        }

        // The CSRF token is added only for POST, PUT and DELETE, and only with auth headers on, so
        // GETs and the login post never carry it.
        var shouldIncludeCsrfPreventionToken = method == HttpMethod.Post ||
                                               method == HttpMethod.Put ||
                                               method == HttpMethod.Delete;
        if (includeAuthenticationHeaders && shouldIncludeCsrfPreventionToken)
        {
            request.Headers.Add("CSRFPreventionToken", _csrfPreventionToken);
        }

        // Blocks the calling thread on the async send, which keeps every public method here
        // synchronous.
        var result = _httpClient.SendAsync(request)
            .GetAwaiter()
            .GetResult();

        _logger.Trace($"Got response: statusCode={result.StatusCode}, reasonPhrase='{result.ReasonPhrase}'");

        return result;
    }

    // The minimum requirements are:
    // - Sys.Audit on / to get the version
    // - Sys.Audit on /nodes/<node> to get information about the hypervisor cpu sockets/cores
    // - VM.Audit on /vms/<vmid> to get information about the virtual machine
    private void CheckPermissions(CapabilitiesDto capabilities)
    {
        _logger.Debug("Checking permissions...");
        _logger.Trace("Datacenter permissions: " + string.Join("; ", capabilities.Datacenter));
        _logger.Trace("Nodes permissions: " + string.Join("; ", capabilities.Nodes));
        _logger.Trace("Vms permissions: " + string.Join("; ", capabilities.Vms));

        // Each scope must grant its own privilege with value 1: Datacenter {"Sys.Audit":1}, Nodes
        // {"Sys.Audit":1} and Vms {"VM.Audit":1} pass, while a missing key or a 0 in any one of
        // them throws.
        if (!HasPermission(capabilities.Datacenter, "Sys.Audit") ||
            !HasPermission(capabilities.Nodes, "Sys.Audit") ||
            !HasPermission(capabilities.Vms, "VM.Audit"))
        {
            throw new ProxmoxNoPermissionsException(null, "The current user doesn't have all the required privileges");
        }
    }

    private static bool HasPermission(IReadOnlyDictionary<string, int> permissions, string permissionName)
    {
        return permissions.ContainsKey(permissionName) && permissions[permissionName] == 1;
    }

    /// <summary>
    /// Unwraps the envelope, so a body {"data":[...]} read as NodeDto[] yields the array itself.
    /// </summary>
    private static T ReadProxmoxResponse<T>(HttpResponseMessage responseMessage)
    {
        return responseMessage.Content.ReadAsAsync<ProxmoxResponseDto<T>>(_serializer).GetAwaiter().GetResult().Data;
    }
}
