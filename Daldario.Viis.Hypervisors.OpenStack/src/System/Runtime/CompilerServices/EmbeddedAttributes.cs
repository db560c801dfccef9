#pragma warning disable SA1403
#pragma warning disable SA1649

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Internal symbol for encoding nullable type information.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event
        | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// The single-byte constructor wraps its byte in a one-element array. The array constructor
        /// assigns the array it receives directly.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte d)
        {
            this.NullableFlags = new byte[] { d };
        }

        public NullableAttribute(byte[] d)
        {
            this.NullableFlags = d;
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// A duplicate of the Microsoft.CodeAnalysis.EmbeddedAttribute.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
