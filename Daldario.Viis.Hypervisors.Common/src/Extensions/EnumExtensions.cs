/*
 * Bitwise flag tests and flag arithmetic on enum values; each value is turned into an Int32 first,
 * so an enum value outside the Int32 range makes Convert throw OverflowException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class EnumExtensions
    {
        public static bool Has(this Enum enumValue, Enum flag)
        {
            int enumValueInt = Convert.ToInt32(enumValue);
            int flagInt = Convert.ToInt32(flag);

            // True when every bit of flag is also set; a zero flag always matches.
            return (enumValueInt & flagInt) == flagInt;
        }

        /// <summary>
        /// The XOR is zero only when both values are identical bit for bit.
        /// </summary>
        public static bool Only(this Enum enumValue, Enum flag) => (Convert.ToInt32(enumValue) ^ Convert.ToInt32(flag)) == 0;

        public static bool AreSubsetOf(this Enum enumValue, Enum flags)
        {
            int enumValueInt = Convert.ToInt32(enumValue);
            int flagsInt = Convert.ToInt32(flags);

            // True when the value sets no bit outside flags: 0b0101 with flags 0b0111 ORs to
            // 0b0111, so the result is true.
            return (enumValueInt | flagsInt) == flagsInt;
        }

        public static T ExceptFlag<T>(this T enumValue, T flag) where T: struct
        {
            int first = Convert.ToInt32(enumValue);
            int second = Convert.ToInt32(flag);

            // Clears the flag bits, so 0b0111 except 0b0010 gives 0b0101; unboxing the int into T
            // works only when T is an enum backed by int.
            return (T)(object)(first & ~second);
        }

        public static IReadOnlyCollection<T> DecomposeOnExclusiveFlags<T>(this T enumValue, bool exceptDefault) where T : struct
        {
            var castedEnumValue = (Enum)(object)enumValue;

            // Every declared member whose bits are all present is returned, combined members
            // included; the zero member always passes HasFlag unless exceptDefault removes it, and
            // Except also removes repeats caused by aliased members.
            return Enum.GetValues(enumValue.GetType())
                .Cast<Enum>()
                .Where(flag => castedEnumValue.HasFlag(flag))
                .Cast<T>()
                .Except(exceptDefault ? EnumerableEx.FromSingle(default(T)) : Enumerable.Empty<T>())
                .ToReadOnlyCollection();
        }
    }
}
