/*
 * Wraps one HttpClient bound to a base address and sends Basic authentication with every request.
 * Each request passes through a logging handler over a handler that follows redirects. Dispose
 * releases the client and clears the base address.
 */
using System.Net.Http.Headers;
using CertificateHelper;
using HttpUtilities;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Infrastructures.NsxT.Rest;

public class HttpRestClient : IHttpRestClient
{
    private HttpClient _httpClient;

    private readonly IComponentLogger _logger;

    public Uri BaseAddress { get; private set; }

    public HttpRestClient(Uri baseUri, string username, string password, IComponentLogger parentLogger)
    {
        BaseAddress = baseUri;
        _logger = parentLogger.CreateChildLogger(GetType());
        var handler = HttpClientHandlerFactory.Create();
        handler.AllowAutoRedirect = true;
        var loggingMessageHandler = new LoggingMessageHandler(_logger, handler);
        _httpClient = new HttpClient(loggingMessageHandler) { BaseAddress = BaseAddress };

        // The credentials are the UTF-8 text username:password in base64; for example admin and pw
        // become YWRtaW46cHc=.
        string credentialsString = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(username + ":" + password));
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentialsString);
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
        _httpClient = null;
        BaseAddress = null;
    }

    public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        return await _httpClient.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
    }
}
