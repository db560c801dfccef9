using System;

namespace Common
{
    public class TimeUtils
    {
        /// <summary>
        /// Converts DateTime to Unix Timestamp
        /// </summary>
        public static uint DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // Unlike DateTimeToUnixTimestampUtc, dateTime is not converted to UTC first, so its
            // Kind is ignored. The cast drops fractional seconds.
            return (uint)(dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Converts nullable Unix Timestamp (UTC time zone) to nullable DateTime
        /// </summary>
        public static DateTime? UnixTimestampUtcToDateTimeOrNull(ulong? timestampUtc)
        {
            // A null timestamp maps to null.
            return timestampUtc == null ? null : UnixTimestampUtcToDateTime(timestampUtc.Value);
        }
        
        /// <summary>
        /// Converts Unix Timestamp (UTC time zone) to DateTime
        /// </summary>
        public static DateTime UnixTimestampUtcToDateTime(ulong timestampUtc)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestampUtc);
        }

        /// <summary>
        /// Converts nullable DateTime to nullable Unix Timestamp
        /// </summary>
        public static ulong? DateTimeToUnixTimestampUtcOrNull(DateTime? dateTime)
        {
            return dateTime == null ? null : DateTimeToUnixTimestampUtc(dateTime.Value);
        }

        /// <summary>
        /// Converts DateTime to Unix Timestamp (UTC time zone)
        /// </summary>
        public static ulong DateTimeToUnixTimestampUtc(DateTime dateTime)
        {
            // ToUniversalTime treats Unspecified kind as local time. For example, 1970-01-01
            // 00:01:30.9 UTC gives 90.
            return (ulong)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
