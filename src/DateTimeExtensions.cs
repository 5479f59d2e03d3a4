/*
 * Date helpers that compute the time elapsed since the Unix epoch, find the most recent occurrence
 * of a chosen first weekday, and build a text label for the week that contains a date from two
 * calls to that week-start search.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// This value has an unspecified Kind, and DateTime subtraction compares raw ticks, so the
        /// input's Kind is not taken into account.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TimeSpan TimeSinceEpoch(this DateTime now)
        {
            return now - Epoch;
        }
        
        /// <summary>Gets the week start based on the input date time value.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetWeekStart(
            this DateTime now, DayOfWeek firstDayOfWeek = DayOfWeek.Monday)
        {
            // Steps back one day at a time, at most six steps, and keeps the time of day. For
            // example, a Wednesday with Monday as the first day moves back two days.
            while (now.DayOfWeek != firstDayOfWeek)
            {
                now = now.AddDays(-1);
            }
            return now;
        }

        /// <summary>
        /// requires that firstDayOfWeek is not Sunday otherwise result would be incorrect
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatWeekRange(
            this DateTime now, DayOfWeek firstDayOfWeek = DayOfWeek.Monday, string separator = "_", 
            string dateFormat = "yyyy-MM-dd", bool exclusiveRange = false)
        {
            if(firstDayOfWeek == DayOfWeek.Sunday)
                throw new ArgumentException(
                    $"\"{nameof(firstDayOfWeek)}({firstDayOfWeek})\" must be different than Sunday, result would be incoherent otherwise");
            
            string weekStart = GetWeekStart(now, firstDayOfWeek).ToString(dateFormat);
            // Adds 6 days for an inclusive range (Monday to Sunday) or 7 for an exclusive one
            // (Monday to the next Monday).
            string weekEnd = GetWeekStart(now, firstDayOfWeek).AddDays(exclusiveRange ? 7 : 6).ToString(dateFormat);
            return $"{weekStart}{separator}{weekEnd}";
        }
    }
}
