/*
 * Exposes four fixed byte sequences as static read-only collections, each written out as ASCII
 * character literals and ending in an '=' byte. The first holds 14 bytes and each of the other
 * three holds 26. The last three differ from one another only in their second-to-last byte.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Common
{
    public static class EncodingTables
    {
        /// <summary>
        /// Each list is built once at type initialization and can be reached only through its
        /// read-only wrapper. The field is also readonly, so neither the contents nor the reference
        /// can change at run time.
        /// </summary>
        public static readonly ReadOnlyCollection<byte> EncodingTable1 = new List<byte>
        {
            (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H', (byte)'O', (byte)'L', (byte)'D', (byte)'E', (byte)'R', (byte)'_', (byte)'1', (byte)'='
        }.AsReadOnly();

        public static readonly ReadOnlyCollection<byte> EncodingTable2 = new List<byte>
        {
            (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H', (byte)'O', (byte)'L', (byte)'D', (byte)'E', (byte)'R', (byte)'_',
            (byte)'K', (byte)'E', (byte)'Y', (byte)'_', (byte)'M', (byte)'A', (byte)'T', (byte)'E', (byte)'R', (byte)'I', (byte)'A', (byte)'L', (byte)'2', (byte)'='
        }.AsReadOnly();

        public static readonly ReadOnlyCollection<byte> EncodingTable3 = new List<byte>
        {
            (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H', (byte)'O', (byte)'L', (byte)'D', (byte)'E', (byte)'R', (byte)'_',
            (byte)'K', (byte)'E', (byte)'Y', (byte)'_', (byte)'M', (byte)'A', (byte)'T', (byte)'E', (byte)'R', (byte)'I', (byte)'A', (byte)'L', (byte)'3', (byte)'='
        }.AsReadOnly();

        public static readonly ReadOnlyCollection<byte> EncodingTable4 = new List<byte>
        {
            (byte)'P', (byte)'L', (byte)'A', (byte)'C', (byte)'E', (byte)'H', (byte)'O', (byte)'L', (byte)'D', (byte)'E', (byte)'R', (byte)'_',
            (byte)'K', (byte)'E', (byte)'Y', (byte)'_', (byte)'M', (byte)'A', (byte)'T', (byte)'E', (byte)'R', (byte)'I', (byte)'A', (byte)'L', (byte)'4', (byte)'='
        }.AsReadOnly();
    }
}
