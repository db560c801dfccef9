/*
 * Sends a SOAP List request to a vCenter's lookup service and turns the registrations it answers
 * with into vim25 endpoint URLs. One HttpClient, built on HttpClientHandlerFactory's handler,
 * serves every call until Dispose. GetLinkedEndpoints blocks on the HTTP calls instead of awaiting
 * them.
 */
using System.Text;
using System.Xml.Linq;
using CertificateHelper;

namespace VmWareConnector.Service;

/// <summary>
/// Client of a vCenter's lookup service (SOAP, namespace urn:lookup), which lists the vCenters of
/// one single sign-on domain: the vCenters linked to each other.
/// </summary>
public sealed class LookupServiceClient : IDisposable
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Lookup = "urn:lookup";

    private readonly Uri _url;
    private readonly HttpClient _httpClient = new(HttpClientHandlerFactory.Create());

    public LookupServiceClient(Uri url)
    {
        _url = url;
    }

    /// <summary>
    /// The vim25 endpoints of the registered vCenters other than the one with the given instance
    /// uuid.
    /// </summary>
    public IEnumerable<Endpoint> GetLinkedEndpoints(string serviceInstanceUuid)
    {
        // The filter asks only for vCenter server registrations (product com.vmware.cis, type
        // vcenterserver) and, within them, only for their vmomi endpoints of type com.vmware.vim.
        var request = new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
            new XElement(Lookup + "List",
                new XElement(Lookup + "_this", new XAttribute("type", "LookupServiceRegistration"), "ServiceRegistration"),
                new XElement(Lookup + "filterCriteria",
                    new XElement(Lookup + "serviceType", new XElement(Lookup + "product", "com.vmware.cis"), new XElement(Lookup + "type", "vcenterserver")),
                    new XElement(Lookup + "endpointType", new XElement(Lookup + "protocol", "vmomi"), new XElement(Lookup + "type", "com.vmware.vim")))))));

        using var content = new StringContent(request.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
        content.Headers.Add("SOAPAction", "urn:lookup/2.0");
        using var response = _httpClient.PostAsync(_url, content).GetAwaiter().GetResult();
        // Any non-success status throws HttpRequestException here, so a SOAP fault sent with
        // status 500 is never parsed.
        response.EnsureSuccessStatusCode();
        var body = XDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());

        // A registration without a serviceId reads as null, which never equals a given uuid, so it
        // is kept. A registration with two endpoints yields two Endpoints. ToList runs the query
        // at once.
        return body.Descendants(Lookup + "returnval")
            .Where(registration => (string?)registration.Element(Lookup + "serviceId") != serviceInstanceUuid)
            .SelectMany(registration => registration.Elements(Lookup + "serviceEndpoints"))
            .Select(endpoint => new Endpoint((string)endpoint.Element(Lookup + "url")!))
            .ToList();
    }

    public void Dispose() => _httpClient.Dispose();

    public sealed record Endpoint(string url);
}
