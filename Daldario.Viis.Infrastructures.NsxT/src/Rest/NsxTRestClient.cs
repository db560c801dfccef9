/*
 * Talks to the NSX-T REST API under api/v1/ over HTTPS. GET requests carry their parameters as a
 * query string and decode the JSON reply, and POST requests send their parameters as a JSON body.
 * List reads follow cursors until all pages are gathered. Connect only builds the HTTP client
 * through a replaceable factory and makes no request; every request goes through the HttpClient
 * property, which throws NsxNotConnectedException when unconnected. Each send turns transport
 * failures and non-success status codes into the NsxT REST exception types.
 */
using System.Net;
using System.Security.Authentication;
using System.Web;
using HttpUtilities;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.NsxT.Dto;
using Daldario.Viis.Infrastructures.NsxT.Exceptions;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;

namespace Daldario.Viis.Infrastructures.NsxT.Rest;

public class NsxTRestClient : INsxTRestClient
{
    /// <summary>
    /// One serializer shared by all instances, used for request bodies and for decoding replies.
    /// </summary>
    private static readonly ISerializer _serializer = new JsonSerializer();

    /// <summary>
    /// Static and settable so the HTTP layer can be replaced; Connect builds each client through
    /// it.
    /// </summary>
    internal static Func<string, string, string, IComponentLogger, IHttpRestClient> CreateHttpRestClient { get; set; } =
        (string address, string username, string password, IComponentLogger logger) =>
        {
            UriBuilder baseUri = new UriBuilder(HttpUtils.AddressToHttpsUri(address));
            // Relative paths such as fabric/virtual-machines are resolved against this base, and
            // the trailing slash keeps v1 in the resulting path.
            return new HttpRestClient(new Uri(baseUri.Uri, "api/v1/"), username, password, logger);
        };

    private readonly IComponentLogger _logger;

    private IHttpRestClient _httpClient;

    private IHttpRestClient HttpClient
    {
        get => _httpClient ?? throw new NsxNotConnectedException();

        set => _httpClient = value;
    }

    public NsxTRestClient(IComponentLogger parentLogger)
    {
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    public void Connect(string address, string username, string password)
    {
        // No request is made here, so bad addresses or credentials first show up on the first
        // request.
        HttpClient = CreateHttpRestClient(address, username, password, _logger);
    }

    public void Disconnect()
    {
        _httpClient?.Dispose();
        _httpClient = null;
    }

    public async Task<T> GetAsync<T>(string requestUri, IDictionary<string, object> parameters = null)
    {
        return await SendAsQueryStringEncodedAsync<T>(HttpMethod.Get, requestUri, parameters)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    public async Task<TItem[]> GetPaginatedAsync<TItem>(string requestUri, IDictionary<string, object> parameters = null)
    {
        // Writes into the caller's dictionary: page_size here and, after each page, the cursor.
        parameters ??= new Dictionary<string, object>();
        parameters["page_size"] = 100;
        var result = new List<TItem>();

        int? resultCount = null;
        while (true)
        {
            var page = await GetAsync<PageDto<TItem>>(requestUri, parameters).ConfigureAwait(continueOnCapturedContext: false);
            result.AddRange(page.Results);

            // The total comes from the first page only; without a result_count, that page's own
            // item count is used, so reading stops after one page. For example, with result_count
            // 250, pages of 100, 100 and 50 bring the total to 250 and the loop ends.
            resultCount ??= page.ResultCount ?? result.Count;

            // An empty page or a blank cursor also ends the loop, even when fewer items than the
            // reported count have arrived.
            if (result.Count >= resultCount.Value ||
                page.Results.Any() == false ||
                string.IsNullOrWhiteSpace(page.Cursor))
            {
                break;
            }


            // The next request repeats the original parameters plus the cursor of the page just
            // read.
            parameters["cursor"] = page.Cursor;
        }

        return result.ToArray();
    }

    public async Task PostAsync(string requestUri, IDictionary<string, object> parameters = null)
    {
        await SendAsJsonAsync(HttpMethod.Post, requestUri, parameters)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    public void Dispose()
    {
        Disconnect();
    }

    private async Task SendAsJsonAsync<T>(HttpMethod method, string requestUri, T content = null)
        where T : class
    {
        using (var request = new HttpRequestMessage(method, new Uri(HttpClient.BaseAddress, requestUri)))
        {
            // A null content sends the request with no body.
            if (content != null)
            {
                request.Content = _serializer.SerializeToHttpContent(content);
            }
            
            // Only the status matters: SendAsync throws on a failure code, and the reply body is
            // ignored.
            await SendAsync(request);
        }
    }

    private async Task<T> SendAsQueryStringEncodedAsync<T>(HttpMethod method, string requestUri, IDictionary<string, object> parameters = null)
    {
        if (parameters != null)
        {
            // Values are URL-encoded when the collection is turned into text, so commas in
            // included_fields are escaped in the query.
            var queryString = HttpUtility.ParseQueryString("");
            foreach (var param in parameters)
            {
                // Each value is converted with ToString, so a null value throws here.
                queryString.Add(param.Key, param.Value.ToString());
            }

            // A '?' is appended, so requestUri is expected to carry no query of its own.
            requestUri += "?" + queryString;
        }

        using (var request = new HttpRequestMessage(method, new Uri(HttpClient.BaseAddress, requestUri)))
        {
            using (var response = await SendAsync(request))
            {
                // The body is decoded with the shared serializer before the response is disposed.
                return await response.Content.ReadAsAsync<T>(_serializer).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
    {
        HttpResponseMessage response;
        try
        {
            response = await HttpClient.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (HttpRequestException e)
        {
            // Transport errors become NsxT REST exceptions that keep the original as the inner
            // exception.
            ThrowNsxTRestException(e);
            throw;
        }

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        // The response reaches the caller only on a 2xx code; anything else becomes an exception
        // carrying method, URI, code and reason.
        throw GetNsxTRestException(request, response);
    }

    private static void ThrowNsxTRestException(HttpRequestException exception)
    {
        // An AuthenticationException inside marks a failed TLS handshake, such as on an untrusted
        // server certificate.
        if (exception.InnerException is AuthenticationException)
        {
            throw new NsxTRestCertificateUntrustedException(exception);
        }

        throw new NsxTRestConnectionException(exception);
    }

    private static Exception GetNsxTRestException(HttpRequestMessage request, HttpResponseMessage response)
    {
        var message = $"Request {request.Method.Method} {request.RequestUri} failed with StatusCode {(int)response.StatusCode} and reason '{response.ReasonPhrase}'";
        // 401 and 403 map to their own types, letting callers tell bad credentials from missing
        // rights; a 404, for example, becomes a plain NsxTRestException whose message holds 404
        // and the reason phrase.
        return response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => new NsxTRestUnauthorizedException(message),
            HttpStatusCode.Forbidden => new NsxTRestForbiddenException(message),
            _ => new NsxTRestException(message),
        };
    }
}
