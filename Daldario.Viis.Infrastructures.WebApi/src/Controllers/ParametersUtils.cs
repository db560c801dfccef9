using Common.Exceptions;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers
{
    /// <summary>
    /// Helpers for parsing request parameters.
    /// </summary>
    public static class ParametersUtils
    {
        /// <summary>
        /// Parses a GUID-string or throws when the format is invalid.
        /// </summary>
        /// <param name="value">GUID-string.</param>
        /// <param name="parameterName">Parameter name used in the error.</param>
        /// <returns>Parsed GUID.</returns>
        /// <exception cref="InvalidParameterFormatException">Throws when the value is not a valid GUID.</exception>
        public static Guid ParseGuidOrThrow(string value, string parameterName)
        {
            // TryParse accepts the standard GUID layouts (with or without hyphens, braces or
            // parentheses), and a null or empty value fails it, so a missing route value reaches
            // the caller as a format error.
            if (!Guid.TryParse(value, out var result))
            {
                throw new InvalidParameterFormatException(parameterName, "Invalid guid format");
            }

            return result;
        }
    }
}
