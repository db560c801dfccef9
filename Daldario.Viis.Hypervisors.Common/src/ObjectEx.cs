/*
 * Tests whether a value equals its type's default using the default equality comparer, which
 * avoids boxing for structs that implement IEquatable.
 */
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class ObjectEx
    {
        public static bool IsDefault<T>(T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
