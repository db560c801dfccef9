using System.Net.Http;
using System.Threading.Tasks;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Contains extension methods on <see cref="HttpContent"/>.
    /// </summary>
    public static class HttpContentExtensions
    {
        /// <summary>
        /// Uses the passed <paramref name="serializer"/> to deserialize the object from the HTTP content
        /// and returns a <see cref="Task"/> that will yield an instance of <typeparamref name="T"/> when completed.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="Task"/> result and the object to deserialize from the HTTP content.</typeparam>
        /// <param name="httpContent">The HTTP content to deserialize the object from.</param>
        /// <param name="serializer">The serializer used to deserialize the object.</param>
        /// <returns>A <see cref="Task"/> that will yield an instance of <typeparamref name="T"/> when completed.</returns>
        public static Task<T> ReadAsAsync<T>(this HttpContent httpContent, ISerializer serializer)
        {
            // No null check is made here; a null serializer throws NullReferenceException on the
            // call, not ArgumentNullException, and the content is read only by whichever format
            // the serializer implements.
            return serializer.DeserializeAsync<T>(httpContent);
        }
    }
}
