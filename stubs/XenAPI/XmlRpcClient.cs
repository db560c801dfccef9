// Stand-in for the XenAPI client library (not served by any registry): the XML-RPC transport that its
// classes use to call a XenServer host. Written from the project's callers.
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CookComputing.XmlRpc;

namespace XenAPI;

/// <summary>
/// Calls XML-RPC methods over HTTP(S). XenServer answers each call with a struct holding Status
/// ("Success" or "Failure") and either Value or ErrorDescription.
/// </summary>
internal sealed class XmlRpcClient
{
    private readonly Uri _url;

    private readonly Func<RemoteCertificateValidationCallback?> _getCertificateCallback;

    public XmlRpcClient(Uri url, Func<RemoteCertificateValidationCallback?> getCertificateCallback)
    {
        _url = url;
        _getCertificateCallback = getCertificateCallback;
    }

    public object? Call(string method, params object?[] parameters)
    {
        var request = new XDocument(new XElement("methodCall",
            new XElement("methodName", method),
            new XElement("params", parameters.Select(p => new XElement("param", Encode(p))))));

        var callback = _getCertificateCallback();
        using var handler = new SocketsHttpHandler();
        if (callback != null)
        {
            handler.SslOptions.RemoteCertificateValidationCallback = callback;
        }

        using var client = new HttpClient(handler);
        using var content = new StringContent(request.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
        using var response = Send(client, content);
        if (!response.IsSuccessStatusCode)
        {
            throw new XmlRpcServerException($"Server returned HTTP {(int)response.StatusCode}: {response.ReasonPhrase}");
        }

        Dictionary<string, object?> result;
        try
        {
            var body = XDocument.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            result = (Dictionary<string, object?>)Decode(body.Root!.Element("params")!.Element("param")!.Element("value")!)!;
        }
        catch (Exception e) when (e is XmlException or NullReferenceException or InvalidCastException or FormatException)
        {
            throw new XmlRpcIllFormedXmlException("The answer is not a well-formed XML-RPC answer", e);
        }

        if ((string?)result["Status"] != "Success")
        {
            throw new Failure(((object?[])result["ErrorDescription"]!).Select(x => x?.ToString() ?? string.Empty).ToArray());
        }

        return result.GetValueOrDefault("Value");
    }

    /// <summary>
    /// Transport failures are raised as WebException, as the HTTP stack of the original library
    /// raises them: a failed TLS handshake with the HttpRequestException (holding the
    /// AuthenticationException) inside.
    /// </summary>
    private HttpResponseMessage Send(HttpClient client, HttpContent content)
    {
        try
        {
            return client.PostAsync(_url, content).GetAwaiter().GetResult();
        }
        catch (HttpRequestException e)
        {
            var status = e.InnerException switch
            {
                AuthenticationException => WebExceptionStatus.TrustFailure,
                SocketException => WebExceptionStatus.ConnectFailure,
                _ => WebExceptionStatus.UnknownError
            };
            throw new WebException(e.Message, e, status, null);
        }
    }

    private static XElement Encode(object? value) => new("value", value switch
    {
        null => new XElement("string", string.Empty),
        string s => new XElement("string", s),
        bool b => new XElement("boolean", b ? "1" : "0"),
        int i => new XElement("int", i),
        long l => new XElement("string", l.ToString(CultureInfo.InvariantCulture)),
        double d => new XElement("double", d.ToString(CultureInfo.InvariantCulture)),
        System.Collections.IDictionary map => new XElement("struct", map.Keys.Cast<object>().Select(k =>
            new XElement("member", new XElement("name", k.ToString()), Encode(map[k])))),
        System.Collections.IEnumerable items => new XElement("array", new XElement("data", items.Cast<object?>().Select(Encode))),
        _ => new XElement("string", Convert.ToString(value, CultureInfo.InvariantCulture))
    });

    private static object? Decode(XElement value)
    {
        var typed = value.Elements().FirstOrDefault();
        if (typed == null)
        {
            return value.Value;
        }

        // This stub returns any other type, such as dateTime.iso8601, as raw text. XML-RPC.NET
        // would turn it into a DateTime.
        return typed.Name.LocalName switch
        {
            "string" => typed.Value,
            "int" or "i4" => int.Parse(typed.Value, CultureInfo.InvariantCulture),
            "boolean" => typed.Value == "1",
            "double" => double.Parse(typed.Value, CultureInfo.InvariantCulture),
            "array" => typed.Element("data")!.Elements("value").Select(Decode).ToArray(),
            "struct" => typed.Elements("member").ToDictionary(m => m.Element("name")!.Value, m => Decode(m.Element("value")!)),
            _ => typed.Value
        };
    }
}
