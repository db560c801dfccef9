/*
 * Pairs an optional HTTP status code with an untyped content object, both fixed at construction,
 * and offers a strict typed getter that throws and a lenient one that falls back to the default of
 * the requested type.
 */
using Common.ErrorHandling;
using System.Net;

namespace HttpUtilities
{
    public class HttpResponseObject
    {
        private readonly HttpStatusCode? _statusCode;
        private readonly object _content;

        public HttpStatusCode? StatusCode
        {
            get
            {
                return _statusCode;
            }
        }

        public object Content
        {
            get
            {
                return _content;
            }
        }

        public HttpResponseObject(HttpStatusCode? statusCode) : this(statusCode, null) { }

        public HttpResponseObject(HttpStatusCode? statusCode, object content)
        {
            _statusCode = statusCode;
            _content = content;
        }

        public T GetContent<T>()
        {
            // A null content is stopped here, before the type test runs.
            Invariant.IsNotNull(_content, "Content is missing");

            if (!(_content is T))
            {
                throw new InvalidCastException(typeof(T).FullName + " is incorrect for Content");
            }

            return (T)_content;
        }

        /// <summary>
        /// Returns default(T) both for null and for content of another type, so for a value type
        /// such as int a missing body and a real 0 look the same.
        /// </summary>
        public T GetContentOrDefault<T>()
        {
            if (_content == null)
            {
                return default;
            }

            if (_content is T)
            {
                return (T)_content;
            }

            return default;
        }
    }
}
