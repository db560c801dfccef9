/*
 * Copies an HTTP request so it can be sent again, since a HttpRequestMessage can be sent only
 * once. The copy keeps the method, URI, version, options and headers, and buffers the content into
 * memory.
 */
using System.Net.Http;

namespace Daldario.Virtualization.Huawei
{
    public static class HttpExtensions
    {
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage request)
        {
            var result = new HttpRequestMessage(request.Method, request.RequestUri)
            {
                Content = await CloneAsync(request.Content).ConfigureAwait(false),
                Version = request.Version
            };

            foreach (var option in request.Options)
            {
                result.Options.Set(new HttpRequestOptionsKey<object?>(option.Key), option.Value);
            }

            // TryAddWithoutValidation copies header values as they are, without parsing them
            // again.
            foreach (var header in request.Headers)
            {
                result.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            return result;
        }

        public static async Task<HttpContent?> CloneAsync(this HttpContent? content)
        {
            if (content == null)
            {
                return null;
            }

            // The whole body is read into memory and rewound so the clone reads from the start;
            // the original content headers, such as Content-Type, are then copied onto the new
            // StreamContent.
            var ms = new MemoryStream();
            await content.CopyToAsync(ms).ConfigureAwait(false);
            ms.Position = 0;

            var result = new StreamContent(ms);

            foreach (var header in content.Headers)
            {
                result.Headers.Add(header.Key, header.Value);
            }

            return result;
        }
    }
}
