/*
 * XenAPI marks a null reference with the literal "OpaqueRef:NULL". This check compares against it
 * ordinally and case-sensitively, so a null opaque_ref is not treated as null.
 */
using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    public static class XenReferenceExtensions
    {
        private const string OpaqueReferenceString = "OpaqueRef:NULL";

        public static bool IsNull<T>(this XenRef<T> reference)
            where T : XenObject<T> =>
           string.Equals(reference.opaque_ref, OpaqueReferenceString);
    }
}
