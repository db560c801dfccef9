/*
 * Takes the opaque reference out of a task result wrapped in XML-RPC value tags. Null or empty
 * input gives null, and unwrapped input is returned unchanged.
 */
using System;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    public static class XenTaskExtensions
    {
        private const string StartValueTag = "<value><array><data><value>";
        private const string EndValueTag = "</value></data></array></value>";

        public static string GetOpaqueReferenceFromResult(this string result)
        {
            if (string.IsNullOrEmpty(result))
            {
                return null;
            }

            if (!result.StartsWith(StartValueTag, StringComparison.Ordinal) || !result.EndsWith(EndValueTag, StringComparison.Ordinal))
            {
                return result;
            }

            var startIndex = StartValueTag.Length;
            // This is a length, not an index. For a 27-character start tag, then "X", then the end
            // tag, IndexOf gives 28, so the length is 1 and "X" is returned.
            var endIndex = result.IndexOf(EndValueTag, StringComparison.Ordinal) - startIndex;
            return result.Substring(startIndex, endIndex);
        }
    }
}
