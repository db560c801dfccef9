/*
 * Copies a slice of an array into a new array.
 */
using System;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class ArrayExtensions
    {
        public static T[] GetSubArray<T>(this T[] data, int startIndex, int length )
        {
            T[] result = new T[length];
            // Throws if startIndex plus length runs past the end of data; a length of zero gives
            // an empty array.
            Array.Copy(data, startIndex, result, 0, length);
            return result;
        }
    }
}
