/*
 * Casts the leading elements of an object array to separate types, one out parameter each, and
 * reports whether every cast succeeded.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class SafeTypeConverter
    {
        /// <summary>
        /// The non-short-circuit &amp; runs every cast even after one fails, so each out parameter
        /// is assigned; extra array elements are ignored, and too few elements throw.
        /// </summary>
        public static bool TryCast<T1, T2, T3, T4>(object[] args, out T1 first, out T2 second, out T3 third, out T4 fourth)
            => TryCast<T1>(args[0], out first)
                & TryCast(args.GetSubArray(1, 3), out second, out third, out fourth);

        public static bool TryCast<T1, T2, T3>(object[] args, out T1 first, out T2 second, out T3 third)
            => TryCast<T1>(args[0], out first)
                & TryCast(args.GetSubArray(1, 2), out second, out third);

        public static bool TryCast<T1, T2>(object[] args, out T1 first, out T2 second)
            => TryCast<T1>(args[0], out first)
                & TryCast<T2>(args[1], out second);

        public static bool TryCast<T1>(object[] args, out T1 first)
            => TryCast<T1>(args[0], out first);

        private static bool TryCast<T>(object arg, out T result)
        {
            result = default;

            // Null fails the is test, so a null element returns false and leaves the default, even
            // when T is a reference type.
            if (!(arg is T))
                return false;

            result = (T) arg;
            return true;
        }
    }
}
