/*
 * Declares an empty internal attribute, applied as [Embedded] to the nullability attributes.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
