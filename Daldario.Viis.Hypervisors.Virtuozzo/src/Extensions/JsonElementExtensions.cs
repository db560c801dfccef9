/*
 * Reads a double from a JSON number or from a numeric string, and returns false with zero for
 * anything else.
 */
using System.Globalization;
using System.Text.Json;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Extensions
{
    public static class JsonElementExtensions
    {
        public static bool TryGetNumber(this JsonElement jsonElement, out double number)
        {
            number = 0;

            if (jsonElement.ValueKind == JsonValueKind.Number &&
                jsonElement.TryGetDouble(out number))
            {
                return true;
            }

            if (jsonElement.ValueKind == JsonValueKind.String &&
                double.TryParse(jsonElement.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out number))
            {
                return true;
            }

            return false;
        }
    }
}
