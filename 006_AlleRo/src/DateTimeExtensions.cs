/*
 * Rounds DateTime values down to a tick resolution, such as whole seconds or minutes, and keeps
 * their Kind; a zero resolution, MinValue and MaxValue come back unchanged.
 */
using System;

namespace AlleRo
{
    public static class DateTimeExtensions
    {
        public static DateTime Truncate(this DateTime dt, long resolution)
        {
            if (resolution == 0L) return dt;
            if (dt == DateTime.MinValue || dt == DateTime.MaxValue) return dt;
            // Drops the ticks past the last whole multiple, so 10:15:42.750 truncated to seconds
            // gives 10:15:42.000.
            return new DateTime(dt.Ticks - (dt.Ticks % resolution), dt.Kind);
        }

        public static DateTime TruncateToSeconds(this DateTime dt)
        {
            return dt.Truncate(TimeSpan.TicksPerSecond);
        }

        public static DateTime TruncateToMinutes(this DateTime dt)
        {
            return dt.Truncate(TimeSpan.TicksPerMinute);
        }
    }
}
