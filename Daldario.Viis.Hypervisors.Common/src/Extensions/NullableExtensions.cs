/*
 * Unwraps a nullable struct and uses the given fallback when it holds no value.
 */
namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class NullableExtensions
    {
        public static T ValueOr<T>(this T? nullableValue, T fallbackValue) where T : struct 
            => nullableValue.GetValueOrDefault(fallbackValue);
    }
}
