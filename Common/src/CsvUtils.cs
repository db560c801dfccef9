/*
 * Escapes a single CSV field for the delimiter chosen at construction.
 */
namespace Common
{
    public class CsvUtils
    {
        public CsvUtils(char delimiter)
        {
            _needEscape = new[]
            {
                '\n',
                '"',
                delimiter
            };
        }

        public string EscapeField(string field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return field;
            }

            // A field holding a newline, a quote or the delimiter is wrapped in quotes, with inner
            // quotes doubled. With ',', a"b,c becomes "a""b,c". Null or blank input comes back
            // unchanged.
            return field.IndexOfAny(_needEscape) < 0 ? field : $"\"{field.Replace("\"", "\"\"")}\"";
        }

        private readonly char[] _needEscape;
    }
}
