/*
 * Opens a SOAP connection to a vim25 service and forwards session, property collector and view
 * calls to the generated client. ConnectAsync builds the binding and client and fetches the
 * service content, storing both only when that succeeds; every later call reads them through
 * properties that throw until then. LoginAsync must follow ConnectAsync, and later calls rely on
 * the session cookie that the binding resends. Every server call goes through Call, which sorts
 * failures into server faults, TLS failures and other transport failures.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Xml;
using CertificateHelper;
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector.Exceptions;
using VmWareConnector.Model;

namespace VmWareConnector;

/// <summary>
/// Talks SOAP to https://address:port/sdk. The session lives in the cookie the server sets at login,
/// kept by the binding. Server certificates are checked by the shared certificate callback.
/// </summary>
internal sealed class VimConnector : IVimConnector
{
    private const int DefaultPort = 443;

    private readonly ConnectOptions _options;
    private readonly IComponentLogger _logger;
    private VimPortTypeClient? _client;
    private ServiceContent? _serviceContent;

    public VimConnector(ConnectOptions options, IComponentLogger parentLogger)
    {
        _options = options;
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    /// <summary>
    /// Both properties throw InvalidOperationException before a successful ConnectAsync;
    /// VimPortTypeClient also throws after DisconnectAsync, so an early or late call fails before
    /// reaching the network.
    /// </summary>
    public ServiceContent ServiceContent => _serviceContent ?? throw new InvalidOperationException("The vim service is not connected");

    public VimPortTypeClient VimPortTypeClient => _client ?? throw new InvalidOperationException("The vim service is not connected");

    public async Task ConnectAsync()
    {
        var url = new UriBuilder(Uri.UriSchemeHttps, _options.Address, _options.Port ?? DefaultPort, "sdk").Uri;
        _logger.Debug($"Connecting to the vim service at {url}...");

        // Cookies carry the login session into later calls; the message size and reader quotas are
        // raised to their maximum because property replies can exceed WCF's default 64 KB limit.
        var binding = new BasicHttpsBinding
        {
            AllowCookies = true,
            MaxReceivedMessageSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max
        };
        var client = new VimPortTypeClient(binding, new EndpointAddress(url));
        client.Endpoint.EndpointBehaviors.Add(new CertificateValidationBehavior());

        // The client is stored only after the service content arrives, so a failed connect leaves
        // the connector unchanged and the mapped exception reaches the caller.
        _serviceContent = await Call(() => client.RetrieveServiceContentAsync(KnownMoRefs.ServiceInstanceReference));
        _client = client;
        _logger.Debug($"Connected to '{_serviceContent.about?.fullName}'");
    }

    public async Task LoginAsync()
    {
        // Needs ConnectAsync first, since ServiceContent supplies the session manager; null is
        // passed as the locale, and the session itself is not stored because the binding keeps its
        // cookie.
        var session = await Call(() => VimPortTypeClient.LoginAsync(ServiceContent.sessionManager, _options.Username, _options.Password, null));
        _logger.Debug($"Logged in as '{session?.userName}'");
    }

    public async Task DisconnectAsync()
    {
        // The client is read before the try so that finally aborts this very client even when
        // logout throws.
        var client = VimPortTypeClient;
        try
        {
            await Call(() => client.LogoutAsync(ServiceContent.sessionManager));
        }
        finally
        {
            _client = null;
            // Abort drops the channel at once without a graceful close, which also works on a
            // faulted channel.
            client.Abort();
        }
    }

    /// <summary>
    /// A null returnval becomes an empty array so callers can enumerate without a null check;
    /// RetrievePropertiesExAsync below passes its returnval through unchanged.
    /// </summary>
    public async Task<ObjectContent[]> RetrievePropertiesAsync(PropertyFilterSpec[] specSet) =>
        (await Call(() => VimPortTypeClient.RetrievePropertiesAsync(new RetrievePropertiesRequest(ServiceContent.propertyCollector, specSet))))
        .returnval ?? Array.Empty<ObjectContent>();

    public async Task<RetrieveResult> RetrievePropertiesExAsync(PropertyFilterSpec[] specSet, RetrieveOptions options) =>
        (await Call(() => VimPortTypeClient.RetrievePropertiesExAsync(new RetrievePropertiesExRequest(ServiceContent.propertyCollector, specSet, options))))
        .returnval;

    public Task<RetrieveResult> ContinueRetrievePropertiesExAsync(string token) =>
        Call(() => VimPortTypeClient.ContinueRetrievePropertiesExAsync(ServiceContent.propertyCollector, token));

    public Task<ManagedObjectReference> CreatePropertyCollectorAsync(ManagedObjectReference propertyCollector) =>
        Call(() => VimPortTypeClient.CreatePropertyCollectorAsync(propertyCollector));

    public Task<ManagedObjectReference> CreateFilterAsync(ManagedObjectReference propertyCollector, PropertyFilterSpec spec, bool partialUpdates) =>
        Call(() => VimPortTypeClient.CreateFilterAsync(propertyCollector, spec, partialUpdates));

    public Task<UpdateSet> WaitForUpdatesExAsync(ManagedObjectReference propertyCollector, string version, WaitOptions options) =>
        Call(() => VimPortTypeClient.WaitForUpdatesExAsync(propertyCollector, version, options));

    public async Task<ContainerView> CreateContainerViewAsync(ManagedObjectReference container, string[] types, bool recursive) =>
        new((await Call(() => VimPortTypeClient.CreateContainerViewAsync(
            new CreateContainerViewRequest(ServiceContent.viewManager, container, types, recursive)))).returnval);

    public Task DestroyViewAsync(ManagedObjectReference view) => Call(() => VimPortTypeClient.DestroyViewAsync(view));

    /// <summary>
    /// Faults that the server answers with pass unchanged; a failed TLS handshake and any other
    /// failure to talk to the server become a VimException.
    /// </summary>
    private static async Task<T> Call<T>(Func<Task<T>> call)
    {
        // Catch order matters: FaultException and SecurityNegotiationException both derive from
        // CommunicationException, so they must be caught before the general clause below, or
        // server faults would be wrapped as VimException.
        try
        {
            return await call();
        }
        catch (FaultException)
        {
            throw;
        }
        catch (SecurityNegotiationException e)
        {
            throw new VimSecurityNegotiationException(e.Message, e);
        }
        catch (CommunicationException e) when (e.InnerException is HttpRequestException { InnerException: System.Security.Authentication.AuthenticationException })
        {
            throw new VimSecurityNegotiationException(e.Message, e);
        }
        catch (Exception e) when (e is CommunicationException or TimeoutException)
        {
            throw new VimException(e.Message, e);
        }
    }

    /// <summary>
    /// Gives calls without a result the same exception mapping by wrapping them as a call that
    /// returns a dummy 0.
    /// </summary>
    private static async Task Call(Func<Task> call) => await Call(async () =>
    {
        await call();
        return 0;
    });

    /// <summary>
    /// Hands the HTTP handler of the channel the shared certificate callback.
    /// </summary>
    private sealed class CertificateValidationBehavior : IEndpointBehavior
    {
        /// <summary>
        /// WCF on .NET runs a Func&lt;HttpClientHandler, HttpMessageHandler&gt; found among the
        /// binding parameters on the handler it creates and uses the handler it returns.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) =>
            bindingParameters.Add(new Func<HttpClientHandler, HttpMessageHandler>(handler =>
            {
                handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                    HttpClientHandlerFactory.ValidateCallback(request, certificate, chain, errors);
                return handler;
            }));

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
