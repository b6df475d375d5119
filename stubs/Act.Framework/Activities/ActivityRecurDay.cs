// Stand-in for the CRM engine's recurrence day: a day of the month, days of the week, a typed day or every business weekday.
using System;
using System.Linq;

namespace Act.Framework.Activities
{
    public partial class ActivityRecurDay
    {
        /// <summary>Every business weekday (Monday to Friday).</summary>
        public ActivityRecurDay()
        {
            DayType = ActivityRecurDayType.ByBusinessWeekday;
        }

        /// <summary>The given day of the month; 0 takes the day of the series start.</summary>
        public ActivityRecurDay(int dayNumber)
        {
            DayType = ActivityRecurDayType.ByDayNumber;
            DayAsInt = dayNumber;
        }

        public ActivityRecurDay(ActivityRecurNamedDay[] days)
        {
            DayType = ActivityRecurDayType.ByDayOfWeek;
            DaysOfWeek = days ?? new ActivityRecurNamedDay[0];
        }

        public ActivityRecurDay(ActivityRecurTypedDay typedDay)
        {
            DayType = ActivityRecurDayType.ByTypedDay;
            TypedDay = typedDay;
        }

        public ActivityRecurDayType DayType { get; }

        public int DayAsInt { get; }

        public ActivityRecurNamedDay[] DaysOfWeek { get; } = new ActivityRecurNamedDay[0];

        public ActivityRecurTypedDay TypedDay { get; }

        /// <summary>
        /// Whether a date is one of this day's dates. ordinal narrows days of the week and typed
        /// days to the nth of the month (1 to 4; 5 is the last); 0 takes every one.
        /// </summary>
        internal bool Matches(DateTime date, DateTime seriesStart, int ordinal, bool withinMonth)
        {
            switch (DayType)
            {
                case ActivityRecurDayType.ByBusinessWeekday:
                    return IsWeekday(date);
                case ActivityRecurDayType.ByDayOfWeek:
                    var days = DaysOfWeek.Length > 0 ? DaysOfWeek : new[] { (ActivityRecurNamedDay)seriesStart.DayOfWeek };
                    if (!days.Contains((ActivityRecurNamedDay)date.DayOfWeek))
                        return false;
                    return !withinMonth || ordinal <= 0 || IsNth(date, ordinal, d => d.DayOfWeek == date.DayOfWeek);
                case ActivityRecurDayType.ByTypedDay:
                    Func<DateTime, bool> kind = d => TypedDay == ActivityRecurTypedDay.Day || (TypedDay == ActivityRecurTypedDay.Weekday) == IsWeekday(d);
                    if (!kind(date))
                        return false;
                    return ordinal <= 0 || IsNth(date, ordinal, kind);
                default:
                    if (!withinMonth)
                        return true;
                    var day = DayAsInt > 0 ? DayAsInt : seriesStart.Day;
                    return date.Day == Math.Min(day, DateTime.DaysInMonth(date.Year, date.Month));
            }
        }

        static bool IsWeekday(DateTime date) => date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;

        /// <summary>Whether date is the nth day of its month that meets kind (5: the last one).</summary>
        static bool IsNth(DateTime date, int ordinal, Func<DateTime, bool> kind)
        {
            var first = new DateTime(date.Year, date.Month, 1);
            var matching = Enumerable.Range(0, DateTime.DaysInMonth(date.Year, date.Month)).Select(i => first.AddDays(i)).Where(kind).ToList();
            var index = ordinal >= 5 ? matching.Count - 1 : ordinal - 1;
            return index >= 0 && index < matching.Count && matching[index] == date.Date;
        }
    }
}
