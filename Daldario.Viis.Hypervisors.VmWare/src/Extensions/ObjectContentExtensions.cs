/*
 * Reads typed property values out of property-collector results. The strict read demands the named
 * property, and the optional read tolerates its absence.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using System.Collections.Generic;
    using System.Linq;

    using VimApi;

    public static class ObjectContentExtensions
    {
        public static T GetPropertyValue<T>(this ObjectContent objectContent, string propertyName)
        {
            // Single throws when propSet is null or the name is absent or repeated, and the cast
            // throws when the stored value has another type.
            return (T)objectContent.propSet.Single(property => property.name == propertyName).val;
        }

        public static T GetOptionalPropertyValue<T>(this ObjectContent objectContent, string propertyName)
        {
            // A null propSet or a missing name returns default, e.g. null for a reference type.
            if (!objectContent.PropertyValueIsPresent(propertyName))
            {
                return default(T);
            }

            return objectContent.GetPropertyValue<T>(propertyName);
        }

        public static IEnumerable<T> GetPropertyValues<T>(this IEnumerable<ObjectContent> objectContents, string propertyName)
        {
            return objectContents.Select(
                objectContent => objectContent.GetPropertyValue<T>(propertyName));
        }

        private static bool PropertyValueIsPresent(this ObjectContent objectContent, string propertyName)
        {
            return (objectContent.propSet != null) &&
                   objectContent.propSet.Any(property => property.name == propertyName);
        }
    }
}
