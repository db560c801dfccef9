/*
 * A plain error body: text fields plus a list of key-value pairs.
 */
using System.Collections.Generic;

namespace ErrorResponse
{
    /// <summary>
    ///     The body of an error response.
    /// </summary>
    public class ErrorDto
    {
        public string Title { get; set; }

        public string Detail { get; set; }

        /// <summary>
        /// Status is a string here, not a number.
        /// </summary>
        public string Status { get; set; }

        public string Code { get; set; }

        public List<ErrorDataItemDto> Data { get; set; }
    }

    public class ErrorDataItemDto
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
