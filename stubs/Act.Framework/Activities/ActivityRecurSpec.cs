// Stand-in for the CRM engine's recurrence of an activity: period, frequency, end and day, and the dates of the series' occurrences.
using System;
using System.Collections.Generic;

namespace Act.Framework.Activities
{
    public partial class ActivityRecurSpec
    {
        /// <summary>The most occurrences listed for one series in one request.</summary>
        internal const int MaxOccurrences = 10000;

        public ActivityRecurPeriod Period { get; set; }

        /// <summary>Every how many periods the activity recurs (1 and up).</summary>
        public int Frequency { get; set; } = 1;

        public DateTime EndDate { get; set; }

        public bool IsEndless { get; set; }

        /// <summary>The month of a yearly recurrence (1 to 12); 0 takes the month of the series start.</summary>
        public int Month { get; set; }

        /// <summary>The ordinal of the day within the month (1 to 4; 5 is the last; 0 every one).</summary>
        public int Modifier { get; set; }

        public ActivityRecurDay Day { get; set; } = new ActivityRecurDay(0);

        internal ActivityRecurSpec Copy() => (ActivityRecurSpec)MemberwiseClone();

        /// <summary>
        /// The dates of the occurrences of a series that starts on seriesStart, from the date of
        /// from up to and including to.
        /// </summary>
        internal IEnumerable<DateTime> Dates(DateTime seriesStart, DateTime from, DateTime to)
        {
            var start = seriesStart.Date;
            if (Period == ActivityRecurPeriod.Never)
            {
                if (start >= from.Date && start <= to)
                    yield return start;
                yield break;
            }
            var last = IsEndless || EndDate == DateTime.MinValue ? to : (EndDate.Date < to ? EndDate.Date : to);
            var frequency = Math.Max(1, Frequency);
            var day = from.Date > start ? from.Date : start;
            int count = 0;
            for (; day <= last && count < MaxOccurrences; day = day.AddDays(1))
            {
                if (Matches(day, start, frequency))
                {
                    count++;
                    yield return day;
                }
                if (day == DateTime.MaxValue.Date)
                    break;
            }
        }

        bool Matches(DateTime day, DateTime start, int frequency)
        {
            var months = (day.Year - start.Year) * 12 + day.Month - start.Month;
            switch (Period)
            {
                case ActivityRecurPeriod.Daily:
                    return Day.DayType == ActivityRecurDayType.ByBusinessWeekday
                        ? Day.Matches(day, start, 0, false)
                        : (day - start).Days % frequency == 0;
                case ActivityRecurPeriod.Weekly:
                    var weekStart = start.AddDays(-(int)start.DayOfWeek);
                    var weeks = (day - weekStart).Days / 7;
                    var weekly = Day.DayType == ActivityRecurDayType.ByDayNumber ? new ActivityRecurDay(new[] { (ActivityRecurNamedDay)start.DayOfWeek }) : Day;
                    return weeks % frequency == 0 && weekly.Matches(day, start, 0, false);
                case ActivityRecurPeriod.Monthly:
                    return months % frequency == 0 && Day.Matches(day, start, Modifier, true);
                case ActivityRecurPeriod.Yearly:
                    var month = Month > 0 ? Month : start.Month;
                    return day.Month == month && (day.Year - start.Year) % frequency == 0 && Day.Matches(day, start, Modifier, true);
                default:
                    return day == start;
            }
        }
    }
}
