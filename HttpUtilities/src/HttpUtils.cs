/*
 * Turns loosely written addresses into Uri objects or host:port strings, with https as the default
 * scheme, and builds message handler pipelines and Basic authorization headers. It also finds a
 * server request's client IP by trying the Forwarded header, then X-Forwarded-For, then the
 * connection's remote address. Each header parser catches and logs its own errors. The constants
 * name the authorization header, the schemes and the HttpContext item keys that the request
 * extension methods use.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Daldario.VIIS.Logging;

namespace HttpUtilities
{
    public class HttpUtils
    {
        private static readonly string SchemePatternGroupName = "scheme";

        private static readonly string HostPatternGroupName = "address";

        private static readonly string PortPatternGroupName = "port";

        private static readonly string PathPatternGroupName = "path";

        private static readonly string QueryPatternGroupName = "query";

        private static readonly Regex AddressPatternRegex = new Regex(
            $@"^\s*((?<{SchemePatternGroupName}>[^:]+)://)?(?<{HostPatternGroupName}>[^:/]+)([:](?<{PortPatternGroupName}>(\d+)))?(?<{PathPatternGroupName}>[^?]+)?(\?(?<{QueryPatternGroupName}>[^\s]*))?\s*$",
            RegexOptions.CultureInvariant);

        public const string AuthorizationHeaderName = "Authorization";
        
        public const string BasicAuthorizationScheme = "Basic";
        
        public const string NegotiateAuthorizationScheme = "Negotiate";

        public const string IgnoreSessionCookiePropertyName = "IgnoreSessionCookie";

        public const string RequestIdPropertyName = "requestId";

        public const string ClientIpPropertyName = "clientIp";

        public static Uri AddressToHttpsUri(string address)
        {
            return AddressToHttpsUriBuilder(address).Uri;
        }

        public static UriBuilder AddressToHttpsUriBuilder(string address)
        {
            if (!Regex.IsMatch(address, "^https?://", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                address = "https://" + address;
            }

            return new UriBuilder(address);
        }

        public static string ConstructAddressHostPortString(Uri uri)
        {
            return uri.Host + ":" + uri.Port;
        }

        /// <summary> Получает строку в виде Host:Port из указанного адреса (Port всегда присутствует, even when absent in source) </summary>
        /// <param name="address">Адрес, из которого обрабатывается хост</param>
        /// <exception cref="FormatException">Неверный формат адреса</exception>
        public static string ConstructAddressHostPortString(string address)
        {
            return ConstructAddressHostPortString(AddressToHttpsUri(address));
        }

        /// <exception cref="ArgumentException">Неверный формат адреса</exception>
        public static Uri AddressToUri(string address, int? defaultHttpsPort = default, int? defaultHttpPort = default)
        {
            // Unlike AddressToHttpsUri, this parses with AddressPatternRegex and rebuilds the URI
            // piece by piece, which lets defaults passed by the caller fill in a missing port.
            var match = AddressPatternRegex.Match(address);

            if (!match.Success)
            {
                throw new ArgumentException($"Failed to parse address '{address}'");
            }

            string scheme = match.Groups[SchemePatternGroupName].Value;

            // An address without "://" has an empty scheme group and is treated as https.
            if (string.IsNullOrWhiteSpace(scheme))
            {
                scheme = Uri.UriSchemeHttps;
            }

            var host = match.Groups[HostPatternGroupName].Value;

            var portString = match.Groups[PortPatternGroupName].Value;

            int? port = null;

            if (string.IsNullOrWhiteSpace(portString))
            {
                if (scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
                    && defaultHttpsPort.HasValue)
                {
                    port = defaultHttpsPort.Value;
                }
                else if (scheme.Equals(Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) 
                    && defaultHttpPort.HasValue)
                {
                    port = defaultHttpPort.Value;
                }
            }
            else
            {
                // The group holds only digits, but a value beyond int range makes int.Parse throw
                // OverflowException, and a value above 65535 is rejected when it is assigned to
                // UriBuilder.Port.
                port = int.Parse(portString, CultureInfo.InvariantCulture);
            }            

            // Trailing slashes are dropped, so "/a/b/" becomes "/a/b", and a lone "/" becomes
            // empty and leaves the builder's default path.
            string path = match.Groups[PathPatternGroupName].Value.TrimEnd('/');

            var query = match.Groups[QueryPatternGroupName].Value;

            var uriBuilder = new UriBuilder(scheme, host);

            if (!string.IsNullOrWhiteSpace(path))
            {
                uriBuilder.Path = path;
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                uriBuilder.Query = query;
            }

            // With no explicit or default port, the builder keeps its own default, and the
            // resulting Uri reports the scheme's standard port.
            if (port != null)
            {
                uriBuilder.Port = port.Value;
            }
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Конструирует из переданных делегирующих хэндлеров (имплементаций <see
        /// cref="System.Net.Http.DelegatingHandler"/>) и точки выполнения (последнего хэндлера с
        /// типом <see cref="System.Net.Http.HttpMessageHandler"/>) конвейер выполнения (связанный
        /// список) Message Handlers.
        /// </summary>
        /// <param name="innerHandler">Финальный хэндлер, в который будут делегироваться запросы.</param>
        /// <param name="handlers">Список делегирующих хэндлеров (имплементаций <see cref="System.Net.Http.DelegatingHandler"/>).</param>
        /// <returns>Последний хэндлер с типом <see cref="System.Net.Http.HttpMessageHandler"/>в связанном списке Message Handlers.</returns>
        public static System.Net.Http.HttpMessageHandler CreateMessageHandlerPipeline(
            System.Net.Http.HttpMessageHandler innerHandler, 
            IEnumerable<System.Net.Http.DelegatingHandler> handlers)
        {
            if (innerHandler == null)
            {
                throw new ArgumentNullException(nameof(innerHandler));
            }

            if (handlers == null)
            {
                return innerHandler;
            }

            // Handlers are linked from the end of the list backwards, so the first one becomes the
            // outermost: for [A, B] and inner handler I, B wraps I, A wraps B, and A is returned.
            // An empty sequence returns innerHandler itself.
            var nextHandler = innerHandler;

            foreach (var handler in handlers.Reverse())
            {
                // Checks run while linking, so if a later handler fails, the handlers already
                // processed keep the InnerHandler they were given.
                if (handler == null)
                {
                    throw new ArgumentNullException("One of delegating handler is null " + nameof(handlers));
                }

                // A handler that already has an inner handler, for example one linked into another
                // pipeline, is rejected rather than relinked.
                if (handler.InnerHandler != null)
                {
                    throw new ArgumentException("One of delegating handler has already inner handler: " + nameof(handlers));
                }

                handler.InnerHandler = nextHandler;
                nextHandler = handler;
            }

            return nextHandler;
        }

        /// <summary>
        /// Получить <see cref="AuthenticationHeaderValue"/>, в котором присутствуют данные для basic аутентификации.
        /// </summary>
        /// <param name="userName"> Имя пользователя. </param>
        /// <param name="userPassword"> Пароль пользователя. </param>
        /// <returns></returns>
        public static AuthenticationHeaderValue GetBasicAuthHeader(string userName, string userPassword)
        {
            return new AuthenticationHeaderValue(BasicAuthorizationScheme,
                EncodeCredentialsToBase64(userName, userPassword));
        }

        /// <summary>
        /// Закодировать креды в строку Base64 для последуюшей передачи в заголовке запроса.
        /// </summary>
        /// <param name="user"> Имя пользователя. </param>
        /// <param name="password"> Пароль пользователя. </param>
        /// <returns></returns>
        public static string EncodeCredentialsToBase64(string user, string password)
        {
            // Builds the "user:password" form that the Basic scheme expects; a null name or
            // password becomes an empty part of the string.
            string credentials = user + ":" + password;

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }

        /// <summary>Извлечь IP-адрес клиента из заголовка `Forwarded`, `X-Forwarded-For` или из подключения <paramref name="context"/>, либо вернуть пустую строку, если адрес не найден. Метод не бросает исключений.</summary>
        public static string ExtractClientIpAddressFromRequestOrEmpty(HttpContext context, IComponentLogger logger)
        {
            // The connection address is the fallback; a parsed Forwarded value takes priority over
            // X-Forwarded-For, and a null result ends up as an empty string.
            var result = context.Connection?.RemoteIpAddress;

            if(TryParseForwardedHeader_NoThrow(context, logger, out var ipv4))
            {
                result = ipv4;
            }
            else if (TryParseXForwardedHeader_NoThrow(context, logger, out var forXForwardedHeader))
            {
                result = forXForwardedHeader;
            }

            return result?.ToString() ?? string.Empty;
        }

        private static bool TryParseXForwardedHeader_NoThrow(HttpContext context, IComponentLogger logger, out IPAddress? ipAddress)
        {
            ipAddress = default;
            try
            {
                if (!(context.Request?.Headers?.TryGetValue("X-Forwarded-For", out var xforwardedForHeader) ?? false))
                {
                    return false;
                }

                var hostAdressStr = xforwardedForHeader.FirstOrDefault()?.Split(',')?.FirstOrDefault();
                if (!string.IsNullOrEmpty(hostAdressStr))
                {
                    return IPAddress.TryParse(hostAdressStr, out ipAddress);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a logged warning and a false result, so header parsing
                // never breaks the request.
                logger.Warn(ex, "Error while parsing X-Forwarded-For header");
            }
            return false;
        }

        private static bool TryParseForwardedHeader_NoThrow(HttpContext context,IComponentLogger logger, out IPAddress? ipAddress)
        {
            ipAddress = default;
            try
            {
                if (!(context.Request?.Headers?.TryGetValue("Forwarded", out var forwardedHeader) ?? false))
                {
                    return false;
                }
                var forwardedForStr = forwardedHeader.FirstOrDefault()?.Split(new[] { ';', ',' })?.FirstOrDefault(x => x.Trim().StartsWith("for", StringComparison.OrdinalIgnoreCase));

                if (forwardedForStr == null)
                {
                    return false;
                }

                // Takes the text after the first '=' and strips double quotes; a segment with no
                // '=' throws IndexOutOfRangeException, which the catch below turns into a warning
                // and false.
                var isIpv4 = forwardedForStr.Trim().Split('=')[1].Trim('"');

                var ipv6SquareBracketStart = isIpv4.IndexOf('[');
                var ipv6SquareBracketEnd = isIpv4.IndexOf(']');
                //IPv6
                if (ipv6SquareBracketStart == 0 && ipv6SquareBracketEnd > 0)
                {
                    // A bracketed IPv6 value keeps only the text between the brackets and drops
                    // any port: in "[2001:db8::1]:4711" the ']' is at index 12, so Substring(1,
                    // 11) yields "2001:db8::1".
                    isIpv4 = isIpv4.Substring(1, ipv6SquareBracketEnd - 1);
                    return IPAddress.TryParse(isIpv4, out ipAddress);
                }
                //IPv4
                var portSeparator = isIpv4.IndexOf(':');
                if (portSeparator > 0)
                {
                    isIpv4 = isIpv4.Substring(0, portSeparator);
                }
                return IPAddress.TryParse(isIpv4, out ipAddress);
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error while parsing Forwarded header");
            }
            return false;
        }
    }
}
