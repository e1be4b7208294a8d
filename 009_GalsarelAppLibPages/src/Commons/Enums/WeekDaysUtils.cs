/*
 * Converts .NET DayOfWeek values to WeekDays and gives week-relative days and dates, reading the
 * current time from ThermostatTime.Instance.Now. Monday counts as the first day of the week and
 * Sunday as the last, so stepping between days wraps at those two ends and week starts fall on a
 * Monday.
 */
namespace Galsarel.App.LibPages.Commons.Enums
{
    using Common.Thermostat;
    using System;

    public class WeekDaysUtils
    {
        /// <summary>
        /// Convert DayOfWeek to WeekDays
        /// because of "public enum DayOfWeek
        /// {
        ///    Sunday = 0,
        ///    Monday = 1,
        ///    ...."
        /// </summary>
        /// <param name="dayOfWeek">A DayOfWeek Value</param>
        /// <returns>WeekDays for the day of week</returns>
        public static WeekDays ConvertToWeekDay(DayOfWeek dayOfWeek)
        {
            // Sunday is 0 in DayOfWeek, so it is mapped explicitly; the other days are cast by
            // number, e.g. Monday (1) becomes the WeekDays member with value 1.
            if (dayOfWeek == DayOfWeek.Sunday)
            {
                return WeekDays.Sunday;
            }

            return (WeekDays)dayOfWeek;
        }

        public static WeekDays Today
        {
            get
            {
                if (ThermostatTime.Instance.Now.Date.DayOfWeek == DayOfWeek.Sunday)
                {
                    return WeekDays.Sunday;
                }

                return (WeekDays)ThermostatTime.Instance.Now.Date.DayOfWeek;
            }
        }

        public static WeekDays Yesterday
        {
            get
            {
                // Steps back one day from midnight today, so on a Monday this gives Sunday.
                if (ThermostatTime.Instance.Now.Date.AddDays(-1).DayOfWeek == DayOfWeek.Sunday)
                {
                    return WeekDays.Sunday;
                }

                return (WeekDays)ThermostatTime.Instance.Now.Date.AddDays(-1).DayOfWeek;
            }
        }

        public static WeekDays FirstWeekDay
        {
            get
            {
                return WeekDays.Monday;
            }
        }

        public static WeekDays LastWeekDay
        {
            get
            {
                return WeekDays.Sunday;
            }
        }

        public static WeekDays GetTomorrow(WeekDays forDay)
        {
            // Sunday ends the week, so it wraps to Monday instead of adding one.
            if (forDay == WeekDays.Sunday)
            {
                return WeekDays.Monday;
            }

            return forDay + 1;
        }

        public static WeekDays GetYesterday(WeekDays forDay)
        {
            // Monday starts the week, so it wraps back to Sunday.
            if (forDay == WeekDays.Monday)
            {
                return WeekDays.Sunday;
            }

            return forDay - 1;
        }

        /// <summary>
        /// Gets the monday date of this week
        /// </summary>
        public static DateTime ThisMonday
        {
            get
            {
                return StartOfWeek(DayOfWeek.Monday);
            }
        }

        /// <summary>
        /// returns the start date of the week based on the startOfWeek
        /// </summary>
        /// <param name="startOfWeek"></param>
        /// <returns></returns>
        private static DateTime StartOfWeek(DayOfWeek startOfWeek)
        {
            // Days elapsed since the week start: for Wednesday (3) and Monday (1) this is 2; on
            // Sunday (0) it is -1, which becomes 6, so Sunday belongs to the week that began the
            // previous Monday.
            int diff = ThermostatTime.Instance.Now.DayOfWeek - startOfWeek;

            if (diff < 0)
            {
                diff += 7;
            }

            // Date strips the time of day, giving midnight of the start day.
            return ThermostatTime.Instance.Now.AddDays(-1 * diff).Date;
        }

        internal static WeekDays GetWeekDay(DateTime endDate)
        {
            return ConvertToWeekDay(endDate.DayOfWeek);
        }
    }
}
