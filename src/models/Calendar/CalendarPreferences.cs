/*
 * Holds a user's calendar settings as plain properties: the work week, working hours, time-slot
 * increments, the first day of the week and the first week of the year, pop-up and banner options,
 * and whether events show.
 */
using System;

namespace act.web.api.models.Calendar
{
    /// <summary>A user's calendar settings, kept as the user's preferences.</summary>
    public class CalendarPreferences
    {
        public DayOfWeek FirsDayOfWorkWeek { get; set; }

        public int NumberOfWorkWeekDays { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTme { get; set; }

        public int DailyCalendarIncrement { get; set; }

        public int WorkWeekCalendarIncrement { get; set; }

        public DayOfWeek FirsDayOfWeek { get; set; }

        /// <summary>
        /// The first week of the year is given as a pair of ints, a month and a day.
        /// </summary>
        public int FirstWeekOfYearMonth { get; set; }

        public int FirstWeekOfYearDay { get; set; }

        /// <summary>
        /// CalendarShowOn and EnablePopupsFor are free strings; nothing here limits their values.
        /// </summary>
        public string CalendarShowOn { get; set; }

        public string EnablePopupsFor { get; set; }

        public int ActivityDurationBanner { get; set; }

        public bool DisplayEvents { get; set; }
    }
}
