using System;
using System.Collections.Generic;
using Act.Framework.Activities;
using Newtonsoft.Json;

namespace act.web.api.models.Activities
{
    /// <summary>
    /// The day of an occurrence: a day number, days of the week, a typed day or every business
    /// weekday (DayType), with the ordinal of the day within the month.
    /// </summary>
    public class RecurDay
    {
        int dayAsInt, ordinal;
        ActivityRecurDayType dayType;
        List<DayOfWeek> daysOfWeek;
        ActivityRecurTypedDay typedDay;

        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public int DayAsInt { get => dayAsInt; set { dayAsInt = value; ChangedProperties.Add(nameof(DayAsInt)); } }

        public ActivityRecurDayType DayType { get => dayType; set { dayType = value; ChangedProperties.Add(nameof(DayType)); } }

        public int Ordinal { get => ordinal; set { ordinal = value; ChangedProperties.Add(nameof(Ordinal)); } }

        public List<DayOfWeek> DaysOfWeek { get => daysOfWeek; set { daysOfWeek = value; ChangedProperties.Add(nameof(DaysOfWeek)); } }

        public ActivityRecurTypedDay TypedDay { get => typedDay; set { typedDay = value; ChangedProperties.Add(nameof(TypedDay)); } }
    }
}
