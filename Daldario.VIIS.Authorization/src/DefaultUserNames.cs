/*
 * Lists the built-in user names as constants and collects them into All using reflection.
 */
using System;
using System.Linq;

namespace Daldario.VIIS.Authorization
{
    public sealed class DefaultUserNames
    {
        public const string Administrator = "admin";
        public const string Svm = "svm";
        public const string Agent = "agent";
        public const string Guest = "guest";
        public const string TenantAdmin = "multitenancy";

        /// <summary>
        /// GetFields also returns All itself. Its value is not a string, so the "as" cast gives
        /// null and the Where filter drops it.
        /// </summary>
        public static readonly string[] All =
            typeof(DefaultUserNames)
                .GetFields()
                .Select(field =>
                    field.GetValue(null) as string)
                .Where(value => !String.IsNullOrEmpty(value))
                .ToArray();
    }
}
