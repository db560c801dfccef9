/*
 * Detects an HTTP 407 proxy-authentication response. Only protocol errors are examined, and the
 * response is checked through Maybe with false as the fallback given to ResultOr.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System.Net;

    using Common;

    public static class WebExceptionExtensions
    {
        public static bool IsProxyAuthenticationException(this WebException webException)
        {
            if (webException.Status != WebExceptionStatus.ProtocolError)
            {
                return false;
            }

            return
                new Maybe<HttpWebResponse>((HttpWebResponse)webException.Response)
                    .ResultOr(httpWebResponse => httpWebResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired, false);
        }
    }
}
