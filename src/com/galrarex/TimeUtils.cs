/*
 * Converts between the current time and Unix timestamps in whole seconds.
 */
using System;

namespace com.galrarex
{
    public static class TimeUtils
    {
        // Seconds since 1970-01-01 UTC.
        public static long GetUnixTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        public static DateTime UnixTimeStampToDateTime(long timestamp)
        {
            // The result is in the device's local time zone, not UTC.
            return DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;
        }
    }
}
