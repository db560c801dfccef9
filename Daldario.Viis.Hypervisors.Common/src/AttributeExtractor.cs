/*
 * Reads the single custom attribute of a given type from an enum member by turning the value into
 * its member name and then into the reflected field.
 */
using System;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class AttributeExtractor
    {
        public static TAttribute GetAttributeFromEnum<TAttribute>(object enumValue) where TAttribute : Attribute
        {
            var enumType = enumValue.GetType();

            // A value with no named member, such as a combination of flags, has no name and raises
            // ArgumentException here.
            var enumValueName = Enum.GetName(enumValue.GetType(), enumValue)
                ?? throw new ArgumentException($"No value {enumValue} in {enumType.Name} enum");

            var field =  enumType.GetField(enumValueName)
                ?? throw new ArgumentException($"No field {enumValueName} in {enumType.Name} enum");

            // Single throws when the member carries no attribute of that type, or more than one.
            return field
                .GetCustomAttributes(typeof(TAttribute), inherit: false).Cast<TAttribute>().Single();
        }
    }
}
