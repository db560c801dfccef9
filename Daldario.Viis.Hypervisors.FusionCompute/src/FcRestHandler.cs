/*
 * Wraps one HttpClient for the REST API. Requests pass through the authentication handler, then a
 * logging handler, then a handler from HttpClientHandlerFactory. Relative URIs resolve against the
 * service base address. Bodies go to and from JSON through one shared serializer. Every send
 * checks the status code, so a non-success reply throws HttpRequestException unless an inner
 * handler throws first. GetPaginatedAsync repeats GetAsync with offset and limit. SetApiVersion
 * rewrites the Accept header that all later requests share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using CertificateHelper;
using Daldario.Viis.Hypervisors.Deployment.Settings.Credential;
using Daldario.Viis.Hypervisors.FusionCompute.Interfaces;
using Daldario.Viis.Hypervisors.FusionCompute.Models;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;
using HttpUtilities;

namespace Daldario.Viis.Hypervisors.FusionCompute
{
    /// <summary>
    /// JSON over HTTPS to https://host:port/service/, logged in through FcAuthenticationMessageHandler;
    /// the API version chosen by the client goes into the Accept header of every request.
    /// </summary>
    public sealed class FcRestHandler : IFcRestHandler, IDisposable
    {
        /// <summary>
        /// The limit sent with each page request.
        /// </summary>
        private const int EntitiesPerPage = 100;
        private static readonly ISerializer Serializer = new JsonSerializer();

        private readonly HttpClient _httpClient;

        public FcRestHandler(ServiceAddress address, CredentialSettings credentials, IComponentLogger parentLogger)
        {
            var logger = parentLogger.CreateChildLogger(typeof(FcRestHandler));
            var loggingHandler = new LoggingMessageHandler(logger, HttpClientHandlerFactory.Create());
            // The handler gets a getter rather than the client, because the client does not exist
            // until this expression completes; the lambda reads the field later.
            _httpClient = new HttpClient(new FcAuthenticationMessageHandler(credentials, () => _httpClient, Serializer, logger, loggingHandler))
            {
                // The trailing slash matters: relative URIs are appended after /service/, whereas
                // without it URI resolution would replace the last segment. With no port given,
                // the default FusionCompute port is used.
                BaseAddress = new Uri($"https://{address.Host}:{address.Port.ValueOr(ServicePort.DefaultFcPort).AsInt}/service/")
            };
            // Starts with a versionless Accept header.
            SetApiVersion(null);
        }

        public void SetApiVersion(string? version)
        {
            // For example, version "v8.0" gives Accept: application/json; charset=UTF-8;
            // version=8.0. A null version leaves out the version parameter.
            var accept = new MediaTypeWithQualityHeaderValue("application/json") { CharSet = "UTF-8" };
            if (version != null)
                accept.Parameters.Add(new NameValueHeaderValue("version", version.TrimStart('v')));

            // Cleared first, so repeated calls replace the Accept value instead of adding more.
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(accept);
        }

        /// <summary>
        /// Pages by offset and limit until the reported total is reached or a page comes back empty.
        /// </summary>
        public async Task<TItem[]> GetPaginatedAsync<TItem, TResult>(string requestUri, IDictionary<string, string>? parameters = null)
            where TResult : ResultDtoBase<TItem>
        {
            // A copy, so the caller's dictionary never receives the offset and limit entries.
            var query = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
            var result = new List<TItem>();
            while (true)
            {
                // The offset is the number of items gathered so far, so it advances by what the
                // server actually returned, even when that is less than the limit.
                query["offset"] = result.Count.ToString();
                query["limit"] = EntitiesPerPage.ToString();
                var page = await GetAsync<TResult>(requestUri, query).ConfigureAwait(false);
                if (page.Items == null || page.Items.Length == 0)
                    break;

                result.AddRange(page.Items);
                // With a reported total of 250, pages bring the count to 100, 200 and 250, and the
                // third page meets the total. A null total makes the test compare the count with
                // itself, so only the first page is read.
                if (result.Count >= (page.Total ?? result.Count))
                    break;
            }

            return result.ToArray();
        }

        public async Task<T> GetAsync<T>(string requestUri, IDictionary<string, string>? parameters = null)
        {
            // GET and DELETE carry their parameters in the query string and send no body.
            using var response = await SendAsync(HttpMethod.Get, WithQuery(requestUri, parameters), null).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<T>(Serializer).ConfigureAwait(false);
        }

        public async Task PostAsync(string requestUri, IDictionary<string, object?>? parameters = null)
        {
            // The response is disposed at once; only its success status matters.
            using var response = await SendAsync(HttpMethod.Post, requestUri, parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// With ConvertErrorToException an error body in a successful reply is thrown as FcException;
        /// error replies are thrown by the authentication handler in any mode.
        /// </summary>
        public async Task<T> PostAsync<T>(string requestUri, ErrorResponseHandlingMode errorResponseHandlingMode = ErrorResponseHandlingMode.None,
            IDictionary<string, object?>? parameters = null)
        {
            using var response = await SendAsync(HttpMethod.Post, requestUri, parameters).ConfigureAwait(false);
            // The body is read as text once, so it can be checked for an error and then
            // deserialized as T.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (errorResponseHandlingMode == ErrorResponseHandlingMode.ConvertErrorToException)
            {
                // A body with no error code yields a null or empty code, and the reply passes
                // through as T.
                var errorInfo = Serializer.Deserialize<ErrorInfoDto>(content);
                if (!string.IsNullOrEmpty(errorInfo?.ErrorCode))
                    throw new FcException(errorInfo);
            }

            return Serializer.Deserialize<T>(content);
        }

        public async Task PutAsync(string requestUri, IDictionary<string, object?> parameters)
        {
            using var response = await SendAsync(HttpMethod.Put, requestUri, parameters).ConfigureAwait(false);
        }

        public async Task<T> DeleteAsync<T>(string requestUri, IDictionary<string, string>? parameters = null)
        {
            using var response = await SendAsync(HttpMethod.Delete, WithQuery(requestUri, parameters), null).ConfigureAwait(false);
            return await response.Content.ReadAsAsync<T>(Serializer).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri, object? content)
        {
            // The request is disposed after sending. The response is returned undisposed, and each
            // caller disposes it with using.
            using var request = new HttpRequestMessage(method, requestUri);
            if (content != null)
                request.Content = Serializer.SerializeToHttpContent(content);

            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            // A non-success status throws here, before any body is read.
            response.EnsureSuccessStatusCode();
            return response;
        }

        private static string WithQuery(string requestUri, IDictionary<string, string>? parameters)
        {
            if (parameters == null || parameters.Count == 0)
                return requestUri;

            // ParseQueryString on an empty string gives a collection whose ToString URL-encodes
            // names and values; for example, {a: "x y"} becomes a=x+y.
            var query = HttpUtility.ParseQueryString(string.Empty);
            foreach (var (name, value) in parameters)
                query.Add(name, value);

            // '?' is appended directly, so requestUri must not already hold a query.
            return requestUri + "?" + query;
        }
    }
}
