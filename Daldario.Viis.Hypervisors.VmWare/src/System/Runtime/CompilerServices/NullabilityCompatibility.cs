#if !NET6_0
#pragma warning disable 0809, 8632
namespace System.Runtime.CompilerServices
{
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// https://docs.microsoft.com/dotnet/api/system.runtime.compilerservices.nullableattribute
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Property |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Parameter |
    AttributeTargets.ReturnValue |
    AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
    [Embedded]
    sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// https://docs.microsoft.com/dotnet/api/system.runtime.compilerservices.nullableattribute.-ctor
        /// </summary>
        public NullableAttribute(byte x)
        {
            NullableFlags = new byte[] { x };
        }

        /// <summary>
        /// https://docs.microsoft.com/dotnet/api/system.runtime.compilerservices.nullableattribute.-ctor
        /// </summary>
        public NullableAttribute(byte[] x)
        {
            NullableFlags = x;
        }
    }

    /// <summary>
    /// https://docs.microsoft.com/dotnet/api/system.runtime.compilerservices.nullablecontextattribute
    /// </summary>
    [AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Method |
    AttributeTargets.Interface |
    AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
    [Embedded]
    sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        /// <summary>
        /// https://docs.microsoft.com/dotnet/api/system.runtime.compilerservices.nullablecontextattribute.-ctor
        /// </summary>
        public NullableContextAttribute(byte x)
        {
            Flag = x;
        }
    }
}
#pragma warning restore 0809, 8632

#endif // !NET6_0
