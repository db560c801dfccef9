/*
 * Reflection helpers that test for a class attribute or project a value out of it.
 */
using System;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class AttributeExtensions
    {
        public static TValue GetAttributeValue<TAttribute,TValue>(this Type type, Func<TAttribute, TValue> valueSelector)
            where TAttribute : Attribute
        {
            // Inherited attributes count here; when several match, only the first one returned by
            // reflection is used, and when none match ArgumentException is raised.
            if (type.GetCustomAttributes(typeof(TAttribute), inherit: true).FirstOrDefault() is not TAttribute attribute)
                throw new ArgumentException($"Attribute {typeof(TAttribute).Name} for type {type.Name} was not found.");

            return valueSelector(attribute);
        }


        /// <summary>
        /// Attribute.GetCustomAttribute throws AmbiguousMatchException when more than one matching
        /// attribute is found.
        /// </summary>
        public static bool HasAttribute<TAttribute>(this Type type) => Attribute.GetCustomAttribute(type, typeof(TAttribute)) is not null;
    }
}
