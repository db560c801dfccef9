/*
 * Deep-copies HTTP requests so a copy can be sent independently of the original. Request cloning
 * copies method, URI, version, options and headers. The body is cloned by buffering it into memory
 * and rebuilding it as StreamContent with the same content headers.
 */
using System.Net.Http.Headers;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    
    public static class HttpExtensions
    {
        public static async Task<HttpRequestMessage> CloneAsync(this HttpRequestMessage request)
        {
            var clone = new HttpRequestMessage(request.Method, request.RequestUri)
                        {
                             Content = await request.Content.CloneAsync().ConfigureAwait(false),
                             Version = request.Version
                        };

            foreach (var option in request.Options)
            {
                // Each option is re-added under its original string key, with object as the key's
                // value type.
                clone.Options.Set(new HttpRequestOptionsKey<object>(option.Key), option.Value);
            }

            clone.Headers.Assign(request.Headers);

            return clone;
        }

        public static async Task<HttpContent?> CloneAsync(this HttpContent? content)
        {
            if (content == null)
            {
                // A request without a body yields a clone without a body.
                return null;
            }

            var memoryStream = new MemoryStream();
            await content.CopyToAsync(memoryStream).ConfigureAwait(false);
            // Rewinds the buffer so the new StreamContent reads from the first byte rather than
            // from the end left by the copy.
            memoryStream.Position = 0;

            var clone = new StreamContent(memoryStream);
            
            foreach (var header in content.Headers)
            {
                clone.Headers.Add(header.Key, header.Value);
            }

            return clone;
        }

        // https://github.com/dotnet/corefx/issues/22195
        public static void Assign(this HttpRequestHeaders lhs, HttpRequestHeaders rhs)
        {
            // Clears first so the target ends with exactly the source headers;
            // TryAddWithoutValidation copies values without format checks.
            lhs.Clear();
            foreach (var header in rhs)
            {
                lhs.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
    }
}
