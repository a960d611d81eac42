/*
 * Date helpers: extension methods that snap a DateTime to week or month boundaries, plus functions
 * for the current UK time and for today's start and end. Week boundaries depend on the current
 * thread culture's first day of the week.
 */
using System;
using System.Globalization;
using System.Threading;

namespace TalvoLin.Droid.Helpers
{
    public static class DateTimeExtension
    {
        public static DateTime FirstDayOfWeek(this DateTime dt)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            // The DayOfWeek values are subtracted. For example, with Monday (1) as the first day,
            // Wednesday (3) gives 2, and Sunday (0) gives -1, which becomes 6 below, meaning the
            // previous Monday.
            int diff = dt.DayOfWeek - ci.DateTimeFormat.FirstDayOfWeek;
            if (diff < 0)
            {
                diff += 7;
            }
            // .Date drops the time of day, so the result is midnight.
            return dt.AddDays(-diff).Date;
        }

        public static DateTime LastDayOfWeek(this DateTime dt)
        {
            // Midnight at the start of the last day, not the end of that day.
            return dt.FirstDayOfWeek().AddDays(6);
        }

        public static DateTime FirstDayOfMonth(this DateTime dt)
        {
            // The time of day is dropped.
            return new DateTime(dt.Year, dt.Month, 1);
        }

        public static DateTime LastDayOfMonth(this DateTime dt)
        {
            // Example: any day in February of a leap year gives 1 February, then 1 March, then the
            // 29th.
            return dt.FirstDayOfMonth().AddMonths(1).AddDays(-1);
        }

        public static DateTime FirstDayOfNextMonth(this DateTime dt)
        {
            return dt.FirstDayOfMonth().AddMonths(1);
        }

        public static DateTime GetGmtDateTime()
        {
            // UK time, so the result follows summer time (GMT+1). The zone ID is the one Android's
            // zone database knows, as in LocalData.GetGMTDateTime.
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            // FindSystemTimeZoneById throws if the device lacks this zone ID.
            DateTime ukTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
            return ukTime;
        }

        public static StartEnd GetTodayWithStartEnd()
        {
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            DateTime ukTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);

            // Built from DateTime.Today, the device's local date. EndDate is one tick before the
            // next midnight, so the range is inclusive at both ends.
            return new StartEnd {
                StartDate = DateTime.Today,
                EndDate = DateTime.Today.AddDays(1).AddTicks(-1)
            };
        }

        public class StartEnd {
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
        }
    }
}
