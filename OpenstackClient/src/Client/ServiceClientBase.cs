/*
 * Base for OpenStack service clients. It owns a default HttpClient built for its address and API
 * version by a BaseHttpClientHandler, and keeps a session token applied as the X-Auth-Token
 * default header. GET, POST, PUT and DELETE calls go through that handler, which shares the
 * callbacks that map statuses and convert exceptions. Paged lists are followed link by link, with
 * a fresh client per page. Members ending in _NoLock expect the caller to hold Lock. The
 * HttpClient and SessionCookie getters take the lock themselves and throw once disposed or while
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Model;
using OpenstackClient.Exceptions;
using OpenstackClient.Interfaces;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Serialization;

namespace OpenstackClient.Client
{
    public class ServiceClientBase : IDisposable
    {
        public ServiceClientBase(Uri address, string apiVersion, string regionId,
            IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory,
            IComponentLogger logger)
        {
            RegionId = regionId;
            Address = address;
            ApiVersion = apiVersion;
            SettingsProvider = settingsProvider;
            Logger = logger;
            HttpExtensionsFactory = httpExtensionsFactory;

            // The handler gets a lambda, so the message handler from the factory is requested when
            // the handler needs it. It also gets the status-to-exception map, the exception
            // converter and the success check, which subclasses can override.
            HttpHandler = new BaseHttpClientHandler(_serializer,
                () => HttpExtensionsFactory.GetBaseMessageHandler(Logger),
                HttpResponseMessageToException,
                ConvertException,
                IsSuccessResponseStatusCode);

            // The empty MessageProcessingHandler sequence is accepted as
            // IEnumerable<DelegatingHandler> through interface covariance.
            _httpClient = CreateHttpClient(address, apiVersion, Enumerable.Empty<MessageProcessingHandler>());
        }

        /// <summary>
        /// The session cookie argument is applied here; it can be replaced later through
        /// UpdateSessionCookie.
        /// </summary>
        public ServiceClientBase(Uri address, string apiVersion, string regionId, string sessionCookie,
            IOpenstackSettingsProvider settingsProvider, IHttpExtensionsFactory httpExtensionsFactory,
            IComponentLogger logger)
            : this(address, apiVersion, regionId, settingsProvider, httpExtensionsFactory, logger)
        {
            // Runs without the lock, since no other thread can reach the object during
            // construction.
            UpdateSessionCookie_NoLock(sessionCookie);
        }

        private BaseHttpClientHandler HttpHandler { get; }

        protected IComponentLogger Logger { get; }

        /// <summary>
        /// Subclasses lock on the same monitor that GetIfNotNull uses. Monitors are reentrant, so
        /// reading HttpClient or SessionCookie inside a locked section does not deadlock.
        /// </summary>
        protected object Lock => _lock;

        protected IOpenstackSettingsProvider SettingsProvider { get; }

        protected IHttpExtensionsFactory HttpExtensionsFactory { get; }

        public string RegionId { get; }

        public Uri Address { get; }

        public string ApiVersion { get; }

        public void UpdateSessionCookie(string sessionCookie)
        {
            Logger.Trace($"Updating sessionCookie for address '{Address}'.");
            lock (Lock)
            {
                UpdateSessionCookie_NoLock(sessionCookie);
            }
        }

        /// <summary>
        /// The base class only releases the default client, and only when disposing.
        /// </summary>
        protected virtual void Disconnect_NoLock(bool isDisposed)
        {
            if (isDisposed)
            {
                _httpClient?.Dispose();
                _httpClient = null;
            }
        }

        protected virtual bool IsSuccessResponseStatusCode(HttpRequestMessage request, HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // special case due to underlying problem: https://github.com/dotnet/runtime/issues/51888
            // just ignore this response and return true because for some reason header Host is not in request url
            if (response.StatusCode == HttpStatusCode.Ambiguous)
            {
                if (request.RequestUri == null)
                {
                    return false;
                }

                var localPath = request.RequestUri.LocalPath;
                if (string.IsNullOrWhiteSpace(localPath) || localPath == "/")
                {
                    return true;
                }
            }

            return false;
        }

        protected HttpClient CreateHttpClient(Uri address, string apiBasePath,
            IEnumerable<DelegatingHandler> additionalMessageHandlers)
        {
            return HttpHandler.CreateHttpClient(address, apiBasePath, additionalMessageHandlers);
        }

        protected HttpClient CreateHttpClient(IEnumerable<DelegatingHandler> additionalMessageHandlers)
        {
            return CreateHttpClient(Address, ApiVersion, additionalMessageHandlers);
        }

        /// <summary>
        /// The overloads differ only in how the next-page link is taken from each chunk, and all
        /// delegate to GetChunkedListItemsImpl.
        /// </summary>
        protected Task<List<T>> GetChunkedListItems<T>(Func<T, string> getServerLink, Uri address, string path,
            IDictionary<string, string> parameters = null)
        {
            return GetChunkedListItemsImpl(getServerLink, address, path, parameters);
        }

        protected Task<List<T>> GetChunkedListItems<T>(Func<T, ServiceLinkDto[]> getServerLinks, Uri address,
            string path,
            IDictionary<string, string> parameters = null)
        {
            return GetChunkedListItemsImpl<T>(chunk =>
            {
                var links = getServerLinks(chunk);
                // Takes the first link whose relation is "next", compared case-insensitively. A
                // null result ends paging.
                return links?.FirstOrDefault(e => e.RelationType?.Equals("next", StringComparison.OrdinalIgnoreCase) ?? false)?.Address;
            }, address, path, parameters);
        }

        protected Task<List<T>> GetChunkedListItems<T>(Func<T, Dictionary<string, string>> getServerLinks,
            Uri address, string path, IDictionary<string, string> parameters = null)
        {
            return GetChunkedListItemsImpl<T>(chunk =>
            {
                var links = getServerLinks(chunk);
                // ReSharper disable once PossibleNullReferenceException
                return links?.FirstOrDefault(e => e.Key.Equals("next", StringComparison.OrdinalIgnoreCase)).Value;
            }, address, path, parameters);
        }

        protected Task<T> GetAsync<T>(HttpClient httpClient, string requestUri,
            IDictionary<string, string> parameters = null)
        {
            return HttpHandler.GetAsync<T>(httpClient, requestUri, parameters);
        }

        protected Task<T> GetAsync<T>(string requestUri, IDictionary<string, string> parameters = null)
        {
            return GetAsync<T>(HttpClient, requestUri, parameters);
        }

        public Task<HttpResponseMessage> PostAsync<TRequestContent>(string requestUri,
            TRequestContent content) where TRequestContent : class
        {
            return PostAsync(HttpClient, requestUri, content);
        }

        public Task<HttpResponseMessage> PostAsync<TRequestContent>(HttpClient httpClient, string requestUri,
            TRequestContent content) where TRequestContent : class
        {
            return HttpHandler.PostAsync<TRequestContent>(httpClient, requestUri, content);
        }

        protected Task<TResponseContent> PostAsync<TRequestContent, TResponseContent>(string requestUri,
            TRequestContent content) where TRequestContent : class
        {
            return HttpHandler.PostAsync<TRequestContent, TResponseContent>(HttpClient, requestUri, content);
        }

        protected Task<TResponseContent> PutAsync<TRequestContent, TResponseContent>(string requestUri,
            TRequestContent content) where TRequestContent : class
        {
            return HttpHandler.PutAsync<TRequestContent, TResponseContent>(HttpClient, requestUri, content);
        }

        protected Task DeleteAsync(string requestUri, IDictionary<string, string> parameters = null)
        {
            return DeleteAsync(HttpClient, requestUri, parameters);
        }

        protected Task DeleteAsync(HttpClient httpClient, string requestUri,
            IDictionary<string, string> parameters = null)
        {
            return HttpHandler.DeleteAsync(httpClient, requestUri, parameters);
        }

        protected Task SendRequestAsync(HttpClient httpClient, HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            return HttpHandler.SendAsync(httpClient, request, cancellationToken);
        }

        protected static readonly string AuthTokenName = "X-Auth-Token";
        /// <summary>
        /// One serializer shared by every instance and handed to each handler.
        /// </summary>
        protected static readonly ISerializer _serializer = new JsonSerializer(null);

        /// <summary>
        /// Throws OpenstackException both after Dispose and when the value is null, always under
        /// the lock.
        /// </summary>
        protected T GetIfNotNull<T>(T value, string valueName) where T : class
        {
            lock (Lock)
            {
                if (_isDisposed)
                {
                    throw new OpenstackException("Disposed");
                }

                if (value != null)
                {
                    return value;
                }

                throw new OpenstackException($"{valueName} is null");
            }
        }

        /// <summary>
        /// Unlike GetIfNotNull, this throws ObjectDisposedException and does not lock, so callers
        /// must hold Lock.
        /// </summary>
        protected void CheckConnectionNotDisposed_NoLock()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException($"Connection disposed to '{Address}'.");
            }
        }

        /// <summary>
        /// Stores the token and rewrites the header on the default client. Because it goes through
        /// the HttpClient getter, it throws after Dispose.
        /// </summary>
        protected void UpdateSessionCookie_NoLock(string sessionCookie)
        {
            _sessionCookie = sessionCookie;
            UpdateSessionCookie_NoLock(HttpClient, sessionCookie);
        }

        /// <summary>
        /// Exceptions are logged at trace level and discarded. A null action does nothing.
        /// </summary>
        protected void Invoke_NoThrow(Action action, string actionName)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Trace($"Safe call to '{actionName}' ends with Exception: {e}");
                // ignore all exceptions
            }
        }

        /// <summary>
        /// 401, 403, 404 and 503 map to dedicated exception types. Every other status maps to the
        /// generic connection exception.
        /// </summary>
        private static Exception HttpResponseMessageToException(HttpResponseMessage response)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return new OpenstackUnauthorizedException();
                case HttpStatusCode.Forbidden:
                    return new OpenstackForbiddenException();
                case HttpStatusCode.NotFound:
                    return new OpenstackNotFoundException();
                case HttpStatusCode.ServiceUnavailable:
                    return new OpenstackServiceUnavailableException();
                default:
                    return new OpenstackConnectionException();
            }
        }

        private async Task<List<T>> GetChunkedListItemsImpl<T>(Func<T, string> getServerLink,
            Uri address, string path, IDictionary<string, string> parameters = null)
        {
            // The first request uses the given address, path and parameters. Later requests use
            // whatever the previous chunk's link points to.
            string requestUri = address.AbsoluteUri;
            string requestPath = path;
            IDictionary<string, string> filteredParameters = parameters;
            var result = new List<T>();
            while (!string.IsNullOrWhiteSpace(requestUri))
            {
                // A new client is built per page because a link may point to a different base
                // address. It carries no API base path and is disposed at the end of each
                // iteration.
                using var httpClient = CreateHttpClient(new Uri(requestUri), null,
                    Enumerable.Empty<MessageProcessingHandler>());

                // Copies the current token onto the page client. The SessionCookie getter throws
                // when no token is set.
                UpdateSessionCookie_NoLock(httpClient, SessionCookie);
                var chunk = await GetAsync<T>(httpClient, requestPath, filteredParameters).ConfigureAwait(false);
                var link = getServerLink(chunk);
                if (link?.StartsWith("/", StringComparison.Ordinal) == true)
                {
                    // Link is base address + path
                    requestUri = new UriBuilder(httpClient.BaseAddress) {Path = ""}.Uri.ToString();
                    requestPath = link;
                }
                else
                {
                    // Link is absolute
                    requestUri = link;
                    requestPath = string.Empty;
                }

                // Later pages are requested by link alone, without the caller's parameters.
                filteredParameters = null;
                result.Add(chunk);
            }

            return result;
        }

        protected static void UpdateSessionCookie_NoLock(HttpClient httpClient, string sessionCookie)
        {
            // The old value is removed first, because Add on request headers appends a second
            // value rather than replacing it.
            if (httpClient.DefaultRequestHeaders.TryGetValues(AuthTokenName, out _))
            {
                httpClient.DefaultRequestHeaders.Remove(AuthTokenName);
            }

            // A null or blank token leaves the header absent, so requests go out without it.
            if (!string.IsNullOrWhiteSpace(sessionCookie))
            {
                httpClient.DefaultRequestHeaders.Add(AuthTokenName, sessionCookie);
            }
        }

        /// <summary>
        /// An HttpRequestException caused by an AuthenticationException becomes a certificate
        /// exception. OpenStack exceptions pass through unchanged, and anything else is wrapped as
        /// a connection exception. The input is logged each time.
        /// </summary>
        private Exception ConvertException(Exception exception)
        {
            Logger.Error($"Processing exception in http call: {exception}");
            if (exception is HttpRequestException)
            {
                if (exception.InnerException is AuthenticationException authenticationException)
                {
                    Logger.Error(authenticationException, "Processing authenticationException exception in http call");
                    return new OpenstackCertificateException(exception);
                }
            }

            if (exception is OpenstackException)
            {
                return exception;
            }

            Logger.Error(exception, "Processing default exception in http call");
            return new OpenstackConnectionException(exception);
        }

        #region IDisposable

        /// <summary>
        /// Runs once, since later calls return at the flag. With disposing false it only marks the
        /// object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            Logger.Trace($"Disposing: {this.Address}, disposing={disposing}");

            if (disposing)
            {
                Disconnect_NoLock(true);
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        private readonly object _lock = new object();

        private HttpClient _httpClient;
        private string _sessionCookie;

        /// <summary>
        /// Set by Dispose and checked by GetIfNotNull and CheckConnectionNotDisposed_NoLock.
        /// </summary>
        protected bool _isDisposed;

        protected HttpClient HttpClient => GetIfNotNull(_httpClient, nameof(HttpClient));

        /// <summary>
        /// Null until a token is given to the second constructor or to UpdateSessionCookie, and
        /// reading it before then throws.
        /// </summary>
        protected string SessionCookie => GetIfNotNull(_sessionCookie, nameof(SessionCookie));
    }
}
