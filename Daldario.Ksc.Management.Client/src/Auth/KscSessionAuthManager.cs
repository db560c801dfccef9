/*
 * Implements session-based login to the KSC REST API on a shared IRestClient, whose default
 * headers carry the session state. Connect optionally picks a virtual server through a header,
 * posts the credentials to the start-session endpoint and stores the returned token as a default
 * header, so later requests through the same client are authenticated. Disconnect ends the session
 * and drops that header, and Ping requires a prior successful Connect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Client.Dto.RequestPayload;
using Daldario.Ksc.Management.Client.Dto.ResponsePayload;
using Daldario.Ksc.Management.Client.Exceptions;
using Daldario.Ksc.Management.Client.Rest;
using Daldario.Ksc.Management.Client.UrlBuilding;
using Daldario.VIIS.Logging;

namespace Daldario.Ksc.Management.Client.Auth;

public class KscSessionAuthManager : KscAuthManagerBase
{
    public override bool IsConnected => _isConnected;
    bool _isConnected;

    readonly IRestClient _client;
    readonly IComponentLogger _logger;
    readonly string _authKey = "X-KSC-Session";
    public KscSessionAuthManager(IRestClient client, IComponentLogger parentLogger)
    {
        _client = client;
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    public override async Task Connect(string username, string password, bool isInternal, string? vKscName = null)
    {
        // The virtual-server header is removed when no name is given, so reconnecting without one
        // does not keep targeting a server chosen earlier.
        if (!string.IsNullOrWhiteSpace(vKscName))
        {
            _client.SetDefaultHeader("X-KSC-VServer", new []{Convert.ToBase64String(Encoding.UTF8.GetBytes(vKscName))});
        }
        else
        {
            _client.RemoveDefaultHeader("X-KSC-VServer");
        }

        // Authorization goes only on this request; if the call throws, no token header is set and
        // the manager stays disconnected.
        var sessionDto = await _client.PostAsync<SessionTokenDto>(UrlBuilder.Api.V10.Session.StartSession,
            new EmptyDto(), new Dictionary<string, string[]>()
            {
                {"Authorization", new[] {GetAuthorizationStr(username, password, isInternal)}}
            });
        _client.SetDefaultHeader(_authKey, new[] { sessionDto.Token });
        _isConnected = true;
        _logger.Info("KscClient: successfully connected.");
    }
        
    public override async Task Disconnect()
    {
        if (!_isConnected)
        {
            return;
        }
        // If ending the session throws, the token header stays set and IsConnected remains true.
        await _client.PostAsync(UrlBuilder.Api.V10.Session.EndSession, new EmptyDto());
        _client.RemoveDefaultHeader(_authKey);
        _isConnected = false;
        _logger.Info("KscClient: successfully disconnected.");
    }

    public override async Task Ping()
    {
        if (!_isConnected)
        {
            throw new KscConnectionException("Client should be connected before ping");
        }

        await _client.PostAsync(UrlBuilder.Api.V10.Session.Ping, new EmptyDto());
    }
}
