using Microsoft.AspNetCore.Http;
using Daldario.VIIS.Logging;

namespace HttpUtilities
{
    /// <summary> Методы-расширения для контекста HTTP запроса сервера. </summary>
    public static class ViisHttpExtensions
    {
        /// <summary>Помещает RequestId в контекст запроса <paramref name="httpContext"/>.</summary>
        public static void PropertyPutRequestId(this HttpContext httpContext)
        {
            // This can run only once per request, because a second Add with the same key throws.
            SetUserDataToHttpContext(
                httpContext,
                HttpUtils.RequestIdPropertyName,
                httpContext.TraceIdentifier);
        }

        /// <summary>Извлечь RequestId из контекста запроса <paramref name="httpContext"/>.</summary>
        public static string PropertyGetRequestId(this HttpContext httpContext)
        {
            // Returns an empty string when the item is absent or is not a string.
            return ExtractUserDataFromHttpContext(
                httpContext,
                HttpUtils.RequestIdPropertyName,
                string.Empty);
        }

        /// <summary>Помещает ClientIp в контекст запроса <paramref name="httpContext"/>.</summary>
        public static void PropertyPutClientIp(this HttpContext httpContext, IComponentLogger logger)
        {
            // An empty string is stored when no address is found, so PropertyTryGetClientIp still
            // returns true after this call.
            SetUserDataToHttpContext(
                httpContext,
                HttpUtils.ClientIpPropertyName,
                HttpUtils.ExtractClientIpAddressFromRequestOrEmpty(httpContext, logger));
        }

        /// <summary>Извлечь ClientIp из контекста запроса <paramref name="httpContext"/>.</summary>
        public static string PropertyGetClientIp(this HttpContext httpContext)
        {            
            return ExtractUserDataFromHttpContext(
                httpContext,
                HttpUtils.ClientIpPropertyName,
                string.Empty);
        }

        /// <summary>Возвращает clientIp, или пустое значение, если его не удалось вытащить.</summary>
        public static bool PropertyTryGetClientIp(this HttpContext httpContext, out string clientIp)
        {
            return TryExtractUserDataFromHttpContext(
                httpContext,
                HttpUtils.ClientIpPropertyName,
                out clientIp);
        }

        /// <summary>Помещает true в контекст запроса <paramref name="httpContext"/> для путей /api/3.0.
        /// Помещать true можно и в другом мидлваре.</summary>
        public static void PropertyPutIgnoreSessionCookie(this HttpContext httpContext)
        {
            // Старое АПИ не понимает такого куки, в результате в web-браузере клиент неприятно вылетал в login
            // поэтому добавляем вот такое условие.
            if (httpContext.Request.Path.StartsWithSegments("/api/3.0", StringComparison.OrdinalIgnoreCase))
            {
                SetUserDataToHttpContext(
                httpContext,
                HttpUtils.IgnoreSessionCookiePropertyName,
                true);
            }
        }

        /// <summary>Извлечь IgnoreSessionCookie из контекста запроса <paramref name="httpContext"/>.</summary>
        public static bool PropertyGetIgnoreSessionCookie(this HttpContext httpContext)
        {
            // Reading as bool? turns an absent item into null and then false. A boxed true matches
            // bool?.
            return ExtractUserDataFromHttpContext<bool?>(
                httpContext,
                HttpUtils.IgnoreSessionCookiePropertyName)
                ?? false;
        }

        /// <summary>Устанавливает значение заголовка Content-Length в длину тела ответа, 
        /// если тело ответа можно читать.</summary>
        public static void PutResponseContentLength(this HttpContext httpContext)
        {
            if (httpContext.Response.Body?.CanRead ?? false)
            {
                // The body length is taken as written so far, so this must run after the body is
                // complete.
                httpContext.Response.Headers.ContentLength = httpContext.Response.Body.Length;
            }
        }

        private static T? ExtractUserDataFromHttpContext<T>(
            HttpContext httpContext,
            string paramName,
            T? defaultValue = default)
        {
            return TryExtractUserDataFromHttpContext<T>(httpContext, paramName, out var result)
                ? result
                : defaultValue;
        }

        private static bool TryExtractUserDataFromHttpContext<T>(
            HttpContext? httpContext,
            string paramName,
            out T? result)
        {
            result = default;
            // A stored null fails the type test and reads as absent.
            if (httpContext?.Items.TryGetValue(paramName, out var value) == true
                    && value is T typedValue)
            {
                result = typedValue;
                return true;
            }
            return false;
        }

        private static void SetUserDataToHttpContext<T>(
            HttpContext httpContext,
            string paramName,
            T value)
        {
            // Add, unlike the indexer, throws on an existing key, so every Put is once per
            // request.
            httpContext.Items.Add(paramName, value);
        }
    }
}
