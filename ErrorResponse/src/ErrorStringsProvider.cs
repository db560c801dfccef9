using System;
using System.Reflection;
using System.Resources;

namespace ErrorResponse
{
    /// <summary>
    /// Provides strings for errors.
    /// </summary>
    public class ErrorStringsProvider
    {
        /// <summary>
        /// This field reads _resourcesPath, which is a const, so the order of the declarations does
        /// not matter. Lookups use the current UI culture, with the neutral resources as fallback.
        /// </summary>
        private static readonly ResourceManager _neutralResourceManager = new ResourceManager(_resourcesPath, typeof(ErrorStringsProvider).Assembly);
        private const string _resourcesPath = "ErrorResponse.Strings.Resources";

        /// <summary>
        /// Provides error text for specified error code.
        /// </summary>
        public static string GetErrorText(ErrorCode code)
        {
            // Resource keys are the enum name plus a suffix, such as "KSC_LoginNotSpecified_Text",
            // so renaming an enum member also means renaming its resource entries.
            return GetString($"{code}_Text");
        }

        /// <summary>
        /// Provides error description for specified error code.
        /// </summary>
        public static string GetDescriptionText(ErrorCode code)
        {
            return GetString($"{code}_Description");
        }

        private static string GetString(string key)
        {
            try
            {
                return _neutralResourceManager.GetString(key);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
