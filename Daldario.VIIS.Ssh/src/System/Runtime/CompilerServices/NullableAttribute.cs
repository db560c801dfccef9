#pragma warning disable

namespace System.Runtime.CompilerServices
{
    using System;
    using System.Runtime.CompilerServices;
        
    // This API is used by the compiler when applying attribute to member definitions.
    // The constructor parameters represent encoded nullability info (corresponding to '?' annotations).
    // The compiler will emit this attribute with a byte value corresponding to the syntactic annotation:
    // - Reference types use 1 for not-null and 2 for nullable. For example, `string` is encoded as 1 and `string?` as 2.
    // - Value types use 0 for oblivious, and T + 1 for not-nullable and T + 2 for nullable. For example, `int` is encoded as 1 and `int?` as 2.
    // - Type parameters use (2 * T) for not-null and (2 * T + 1) for nullable. For example, `T` is encoded as 2 and `T?` as 3.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, 
                    AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type in the annotated signature, in the order of the encoding described
        /// above.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// A single flag applies to the whole type, including any nested type arguments.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }

        /// <summary>
        /// The array is kept as given, not copied; its length must match the number of types being
        /// annotated.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
