using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Resources;
using System.Text.RegularExpressions;

namespace ErrorResponse
{
    /// <summary>
    ///     Provides methods to work with errors.
    /// </summary>
    public static class ErrorResponseHelper
    {
        /// <summary>
        ///     Creates error DTO.
        /// </summary>
        /// <param name="statusCode">The HTTP response status for error.</param>
        public static ErrorDto CreateErrorDto(HttpStatusCode statusCode)
        {
            return CreateErrorDto((int)statusCode);
        }

        /// <summary>
        ///     Creates error DTO.
        /// </summary>
        /// <param name="e">The exception for which the DTO will be created.</param>
        /// <param name="statusCode">The HTTP response status for error.</param>
        public static ErrorDto CreateErrorDto(Exception e, HttpStatusCode statusCode)
        {
            return CreateErrorDto(e, (int)statusCode);
        }

        /// <summary>
        ///     Creates error DTO with error message.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="e">The exception for which the DTO will be created.</param>
        /// <param name="statusCode">The HTTP response status for error.</param>
        public static ErrorDto CreateErrorDto(ErrorCode code, Exception e, HttpStatusCode statusCode)
        {
            return CreateErrorDto(code, e, (int)statusCode);
        }

        /// <summary>
        ///     Creates error DTO with message.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="data">The additional fails in error message.</param>
        /// <param name="statusCode">The HTTP response status for error.</param>
        public static ErrorDto CreateErrorDto(ErrorCode code, Dictionary<string, string> data, HttpStatusCode statusCode)
        {
            return new ErrorDto
            {
                Title = GetTitleMessage(code, data),
                Detail = GetDetailMessage(code, data),
                Status = ((int)statusCode).ToString(),
                Code = code.ToString(),
                Data = data.Select(x => new ErrorDataItemDto { Key = x.Key.ToString(), Value = x.Value.ToString() }).ToList()
            };
        }

        /// <summary>
        ///     Provides title message for code with error data.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="data">Error data dictionary.</param>
        public static string GetTitleMessage(ErrorCode code, IDictionary data)
        {
            // With no localized text for the code, the enum name itself becomes the title, so the
            // title is never null.
            return BuildMessageWithKeys(ErrorStringsProvider.GetErrorText(code) ?? code.ToString(), data);
        }

        /// <summary>
        ///     Provides detail message for code with error data.
        /// </summary>
        /// <param name="code">Error code.</param>
        /// <param name="data">Error data dictionary.</param>
        public static string GetDetailMessage(ErrorCode code, IDictionary data)
        {
            var descrMessage = ErrorStringsProvider.GetDescriptionText(code);
            // A missing or whitespace-only description gives a null Detail rather than an empty
            // one.
            return string.IsNullOrWhiteSpace(descrMessage) ? null : BuildMessageWithKeys(descrMessage, data);
        }

        private static ErrorDto CreateErrorDto(int statusCode)
        {
            // Only Status is set; Title, Detail, Code and Data are left at their defaults.
            return new ErrorDto
            {
                Status = statusCode.ToString()
            };
        }

        private static ErrorDto CreateErrorDto(Exception e, int statusCode)
        {
            return new ErrorDto
            {
                Status = statusCode.ToString(),
                Data = CreateErrorDataItemDto(e)
            };
        }

        private static ErrorDto CreateErrorDto(ErrorCode code, Exception e, int statusCode)
        {
            return new ErrorDto
            {
                Title = GetTitleMessage(code, e.Data),
                Detail = GetDetailMessage(code, e.Data),
                Status = statusCode.ToString(),
                Code = code.ToString(),
                Data = CreateErrorDataItemDto(e)
            };
        }

        private static List<ErrorDataItemDto> CreateErrorDataItemDto(Exception e)
        {
            // Only entries whose key and value are both strings are kept; other entries in
            // Exception.Data are left out of the response.
            return e.Data.Cast<DictionaryEntry>()
                .Where(entry => entry.Key is string && entry.Value is string)
                .Select(entry => new ErrorDataItemDto { Key = entry.Key.ToString(), Value = entry.Value.ToString() }).ToList();
        }

        private static string BuildMessageWithKeys(string text, IDictionary data)
        {
            try
            {
                // Every "{name}" placeholder is swapped for the matching data value; a missing key
                // or null value becomes an empty string. For "Host {host} down" with host=esx1 the
                // text is "Host esx1 down". The pattern needs at least one non-brace character, so
                // "{}" is left as it is.
                return Regex.Replace(text, @"\{([^}]+)\}", s => GetDataValue(data, s.Groups[1].Value),
                    RegexOptions.CultureInvariant);
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetDataValue(IDictionary data, object key)
        {
            // A null dictionary or an absent key gives null, which Regex.Replace inserts as empty
            // text.
            if (data == null || !data.Contains(key))
                return null;
            return data[key]?.ToString();
        }
    }
}
