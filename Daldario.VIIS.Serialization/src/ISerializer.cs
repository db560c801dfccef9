using System.Net.Http;
using System.Threading.Tasks;

namespace Daldario.VIIS.Serialization
{
    /// <summary>
    /// Serializer for DTO.
    /// </summary>
    public interface ISerializer
    {
        /// <summary>
        /// SerializeToHttpContent value(T object) to HttpContent.
        /// </summary>
        /// <typeparam name="T">Type of DTO.</typeparam>
        /// <param name="obj">Instance of the <typeparamref name="T"/>.</param>
        /// <returns>Instance of the <see cref="HttpContent"/> with object of the <typeparamref name="T"/> serialized into it.</returns>
        HttpContent SerializeToHttpContent<T>(T obj);
        
        /// <summary>
        /// Serialize object to string representation.
        /// </summary>
        /// <typeparam name="T">Type of DTO.</typeparam>
        /// <param name="obj">Instance of the <typeparamref name="T"/>.</param>
        /// <returns>The string that represents the serialized object of the <typeparamref name="T"/>.</returns>
        string Serialize<T>(T obj);

        /// <summary>
        /// Deserializes the body of an HTTP message as an instance of the specified type asynchronously.
        /// </summary>
        /// <typeparam name="T">Type of DTO.</typeparam>
        /// <param name="content">The HTTP content that contains serialized object of the <typeparamref name="T"/>. </param>
        /// <returns>Deserialized object of the <typeparamref name="T"/>.</returns>
        Task<T> DeserializeAsync<T>(HttpContent content);

        /// <summary>
        /// Deserialize object from string.
        /// </summary>
        /// <typeparam name="T">Type of DTO.</typeparam>
        /// <param name="content">String content to deserialize object. </param>
        /// <returns>Instance of the <typeparamref name="T"/>.</returns>
        T Deserialize<T>(string content);
    }
}
