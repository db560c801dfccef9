/*
 * Declares marker attributes for classes, methods, properties, fields, parameters and enums. Every
 * constructor discards its arguments and none of the types has a property. The values written at
 * an attribute site therefore stay only in that site's metadata.
 */
using System;

// Descriptive markers for API documentation; nothing at run time reads them.
namespace Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SupportedConsumeMediaTypesAttribute : Attribute
    {
        /// <summary>
        /// The arguments are dropped, and an empty list is accepted.
        /// </summary>
        public SupportedConsumeMediaTypesAttribute(params string[] mediaTypes)
        {
        }
    }

    /// <summary>
    /// DTOs describe their properties under several vocabularies; each flag is optional.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PropertyMetadataAttribute : Attribute
    {
        /// <summary>
        /// Every flag defaults to false, so an attribute site names only the flags it sets.
        /// </summary>
        public PropertyMetadataAttribute(bool all = false, bool read = false, bool write = false,
            bool isFilterable = false, bool isSortable = false, bool skipNull = false,
            bool isSecret = false, bool isReadOnly = false, bool isNullable = false, bool isWriteOnly = false,
            bool metadata = false, bool required = false, bool generated = false)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class WrappingEnumAttribute : Attribute
    {
        public WrappingEnumAttribute(Type enumType, string? converterClassName = null)
        {
        }
    }

    /// <summary>
    /// AllowMultiple lets one member carry several types, one attribute per type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class DescribedDynamicTypeAttribute : Attribute
    {
        public DescribedDynamicTypeAttribute(Type type)
        {
        }
    }

    /// <summary>
    /// Takes no arguments; its presence alone marks the enum or class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Class)]
    public class EnumStringDtoMappingAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class ParameterMetadataAttribute : Attribute
    {
        public ParameterMetadataAttribute(bool value)
        {
        }
    }
}
