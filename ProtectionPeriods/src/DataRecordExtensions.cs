using System.Data;

namespace ProtectionPeriods;

    /// <summary>
    /// Extensions for the <see cref="IDataRecord"/> interface
    /// </summary>
    public static class DataRecordExtensions
    {
        /// <summary>
        /// Returns the value of a specified field of type <see cref="string"/>
        /// </summary>
        /// <param name="index">The zero-based column ordinal</param>
        public static string GetNullableStringValue(this IDataRecord dataRecord, int index)
        {
            // A NULL column yields null instead of the exception that GetString throws on DBNull,
            // so callers must accept null results.
            return dataRecord.IsDBNull(index) ? null : dataRecord.GetString(index);
        }
    }
