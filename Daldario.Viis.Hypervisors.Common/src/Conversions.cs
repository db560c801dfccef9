/*
 * Turns a hex string into bytes, and can also decode those bytes as text in a chosen encoding.
 */
using System;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class Conversions
    {
        public static string HexStringToString(string hexString, System.Text.Encoding encoding)
            => encoding.GetString(HexStringToByteArray(hexString));

        /// <summary>
        /// Each even index is parsed with the next character as one byte, so "4A0F" gives 0x4A and
        /// 0x0F; with an odd length the last Substring throws.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString) => Enumerable
            .Range(0, hexString.Length)
            .Where(characterIndex => characterIndex % 2 == 0)
            .Select(characterIndex => Convert.ToByte(hexString.Substring(characterIndex, 2), 16))
            .ToArray();
    }
}
