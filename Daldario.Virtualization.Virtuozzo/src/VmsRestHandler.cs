using Common.Vms;

using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using Daldario.Virtualization.Virtuozzo.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

using CertificateHelper;

using HttpUtilities;

namespace Daldario.Virtualization.Virtuozzo;

public class VmsRestHandler : IDisposable
{
    /// <summary>
    /// Sent as limit on each paginated request and used as the divisor when computing the page
    /// count.
    /// </summary>
    private const int PerPage = 100;

    /// <summary>
    /// One instance is shared by all handlers and used for both success bodies and ErrorInfoDto
    /// bodies.
    /// </summary>
    private static readonly ISerializer _serializer =
        new VIIS.Serialization.JsonSerializer();

    /// <summary>
    /// Credentials are kept so that AuthorizeAsync can log in again whenever the server reports
    /// UserInvalidToken.
    /// </summary>
    private readonly string _username;
    private readonly string _password;
    /// <summary>
    /// Owned by this handler and disposed in Dispose; its cookie container carries the session from
    /// one call to the next.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly IComponentLogger _logger;

    /// <summary>
    /// The child logger is created before the client because CreateHttpClientFrom wires it into the
    /// logging handler.
    /// </summary>
    public VmsRestHandler(ServiceAddress address, string username, string password, IComponentLogger parentLogger)
    {
        _username = username;
        _password = password;
        _logger = parentLogger.CreateChildLogger(GetType());
        _httpClient = CreateHttpClientFrom(address, _logger);
    }

    /// <summary>
    /// Posts login and password as a form body to auth. authorizeIfNeeded is false, so a failing
    /// login surfaces as VmsException instead of starting another login. Nothing is read from the
    /// result, so the session that later requests use lives in the client's cookies.
    /// </summary>
    public Task AuthorizeAsync()
    {
        var parameters = new Dictionary<string, string>
        {
            { "login", _username },
            { "password", _password },
        };

        return PostAsync<ResponseDto>("auth", parameters, authorizeIfNeeded: false);
    }

    /// <summary>
    /// Requests pages 1, 2 and onward until the page count derived from the latest Total is
    /// reached, concatenating Items in page order. totalPages starts at 1, so the first page is
    /// always fetched, even for an empty list.
    /// </summary>
    public async Task<TItem[]> GetPaginatedAsync<TItem, TResult>(
        string requestUri,
        IDictionary<string, string>? parameters = null)
        where TResult : PaginatedListResultDtoBase<TItem>
    {
        var result = new List<TItem>();
        var pageNumber = 1;
        var totalPages = 1;

        while (pageNumber <= totalPages)
        {
            var paginator = await GetPageAsync<TItem, TResult>(requestUri, pageNumber, PerPage, parameters)
                .ConfigureAwait(continueOnCapturedContext: false);

            // Ceiling division: Total 250 gives (250 + 99) / 100 = 3 pages, Total 100 gives 1, and
            // Total 0 gives 0, which ends the loop after the first page. Total is re-read on every
            // page, so a change in the server's count changes how many pages are fetched.
            totalPages = (paginator.Total + PerPage - 1) / PerPage;
            // A page whose Items is null makes AddRange throw ArgumentNullException.
            result.AddRange(paginator.Items);
            pageNumber++;
        }

        return result.ToArray();
    }

    /// <summary>
    /// Fetches the envelope type TResult and returns only its Result, for example the VersionDto
    /// inside VersionResultDto.
    /// </summary>
    public async Task<TItem> GetSingularAsync<TItem, TResult>(
        string requestUri,
        IDictionary<string, string>? parameters = null)
        where TResult : ResultDtoBase<TItem>
    {
        var result = await GetAsync<TResult>(requestUri, parameters)
            .ConfigureAwait(continueOnCapturedContext: false);

        return result.Result;
    }

    public Task<T> GetAsync<T>(
        string requestUri,
        IDictionary<string, string>? parameters = null)
    {
        return SendAsQueryStringEncodedAsync<T>(HttpMethod.Get, requestUri, parameters);
    }

    /// <summary>
    /// authorizeIfNeeded lets AuthorizeAsync skip the re-login retry that every other request gets.
    /// </summary>
    public Task<T> PostAsync<T>(
        string requestUri,
        IDictionary<string, string>? parameters = null,
        bool authorizeIfNeeded = true)
    {
        return SendAsFormUrlEncodedAsync<T>(HttpMethod.Post, requestUri, parameters, authorizeIfNeeded);
    }

    /// <summary>
    /// Sends no parameters, so the target must already be encoded in requestUri.
    /// </summary>
    public Task<T> DeleteAsync<T>(string requestUri)
    {
        return SendAsQueryStringEncodedAsync<T>(HttpMethod.Delete, requestUri);
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }

    /// <summary>
    /// Adds page and limit to the parameter dictionary, creating one when the caller passed null. A
    /// caller's dictionary is modified in place and reused for every page, so each iteration
    /// overwrites the previous page and limit values instead of adding duplicates.
    /// </summary>
    private async Task<PaginatorDto<TItem>> GetPageAsync<TItem, TResult>(
        string requestUri,
        int page,
        int perPage,
        IDictionary<string, string>? parameters = null)
    where TResult : PaginatedListResultDtoBase<TItem>
    {
        parameters ??= new Dictionary<string, string>();
        parameters["page"] = page.ToString();
        parameters["limit"] = perPage.ToString();

        // Only the paginator is returned; the envelope's request_id is dropped.
        var result = await GetAsync<TResult>(requestUri, parameters).ConfigureAwait(continueOnCapturedContext: false);
        return result.Paginator;
    }

    private Task<T> SendAsFormUrlEncodedAsync<T>(
        HttpMethod method,
        string requestUri,
        IDictionary<string, string>? parameters = null,
        bool authorizeIfNeeded = true)
    {
        // Without parameters the request carries no body at all.
        var request = new HttpRequestMessage(method, requestUri);
        if (parameters is not null)
        {
            request.Content = new FormUrlEncodedContent(parameters);
        }

        return SendAsync<T>(request, authorizeIfNeeded);
    }

    /// <summary>
    /// Requests built here always use the default authorizeIfNeeded of true.
    /// </summary>
    private Task<T> SendAsQueryStringEncodedAsync<T>(
        HttpMethod method,
        string requestUri,
        IDictionary<string, string>? parameters = null)
    {
        if (parameters is not null)
        {
            // ParseQueryString on an empty string yields an empty collection whose ToString
            // URL-encodes keys and values; for example, page 2 and limit 100 become
            // page=2&limit=100.
            var queryParams = HttpUtility.ParseQueryString(string.Empty);
            foreach (var (key, value) in parameters)
            {
                queryParams.Add(key, value);
            }

            // The query is appended to the relative path before base-address resolution; an empty
            // dictionary still appends a bare question mark.
            requestUri = $"{requestUri}?{queryParams}";
        }

        var request = new HttpRequestMessage(method, requestUri);

        return SendAsync<T>(request);
    }

    private async Task<T> SendAsync<T>(HttpRequestMessage request, bool authorizeIfNeeded = true)
    {
        // ResponseContentRead buffers the whole body before returning, and the response is
        // disposed when this method ends.
        using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead)
            .ConfigureAwait(continueOnCapturedContext: false);

        if (!response.IsSuccessStatusCode)
        {
            ErrorInfoDto errorInfo;

            try
            {
                // A non-success response is first read as an ErrorInfoDto, so its code can drive
                // re-login or become a VmsException.
                errorInfo = await response.Content.ReadAsAsync<ErrorInfoDto>(_serializer)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception exception)
            {
                _logger.Debug(
                    $"The response cannot be parsed as an {nameof(ErrorInfoDto)}, exception: {exception}");

                // The status is known not to be a success, so EnsureSuccessStatusCode throws
                // HttpRequestException here; the throw below only satisfies definite assignment of
                // errorInfo.
                response.EnsureSuccessStatusCode();
                throw new InvalidOperationException();
            }

            // re-authorize (might be a consequence of periodic session expiration)
            if (errorInfo.Code == "UserInvalidToken" && authorizeIfNeeded)
            {
                // Logging in again refreshes the session cookies that the retry then sends.
                await AuthorizeAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);

                // A new message is needed because HttpClient refuses to send the same message
                // instance twice; the method, the URI (already including any query string) and the
                // body are carried over.
                var retryRequest = new HttpRequestMessage(request.Method, request.RequestUri)
                {
                    Content = request.Content,
                };

                // Passing false limits this to one retry, so a second UserInvalidToken ends in
                // VmsException.
                return await SendAsync<T>(retryRequest, authorizeIfNeeded: false)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            // Any other error code, or UserInvalidToken on a call that disallows re-login, is
            // raised with the server's message and code.
            throw new VmsException(errorInfo);
        }

        // Success bodies are deserialized straight into T; for paginated and singular calls T is
        // the envelope type.
        return await response.Content.ReadAsAsync<T>(_serializer)
            .ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Builds the client pipeline: a logging handler wrapped around a sockets handler that follows
    /// redirects and keeps cookies.
    /// </summary>
    private static HttpClient CreateHttpClientFrom(ServiceAddress address, IComponentLogger logger)
    {
        SocketsHttpHandler handler = HttpClientHandlerFactory.Create();
        handler.AllowAutoRedirect = true;
        handler.UseCookies = true;
        // Each client gets its own container, so each handler keeps its own session.
        handler.CookieContainer = new CookieContainer();

        // Requests and responses pass through LoggingMessageHandler, which is given a
        // VmsSensitiveDataRemover, before reaching the sockets handler.
        var loggingMessageHandler =
            new LoggingMessageHandler(logger, new VmsSensitiveDataRemover(), handler);

        var client = new HttpClient(loggingMessageHandler)
        {
            BaseAddress = new Uri($"https://{address}/api/0/"),
        };

        return client;
    }
}
