/*
 * Describes how an activity series repeats: its RecurType period, Frequency, SeriesStart,
 * SeriesEnd or IsEndless, Month, and a nested RecurDay. Each setter stores the value and adds the
 * property's name to ChangedProperties, even when the new value equals the old one.
 */
using System;
using System.Collections.Generic;
using Act.Framework.Activities;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Activities
{
    /// <summary>How a series recurs: period, frequency, start and end, month and day.</summary>
    [MapHint]
    public class RecurSpec
    {
        DateTime seriesStart, seriesEnd;
        int month, frequency;
        bool isEndless;
        ActivityRecurPeriod recurType;
        RecurDay day;

        /// <summary>
        /// Not serialized, and being a set it lists a property once however often it is set.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public DateTime SeriesStart { get => seriesStart; set { seriesStart = value; ChangedProperties.Add(nameof(SeriesStart)); } }

        public DateTime SeriesEnd { get => seriesEnd; set { seriesEnd = value; ChangedProperties.Add(nameof(SeriesEnd)); } }

        public int Month { get => month; set { month = value; ChangedProperties.Add(nameof(Month)); } }

        public int Frequency { get => frequency; set { frequency = value; ChangedProperties.Add(nameof(Frequency)); } }

        public bool IsEndless { get => isEndless; set { isEndless = value; ChangedProperties.Add(nameof(IsEndless)); } }

        public ActivityRecurPeriod RecurType { get => recurType; set { recurType = value; ChangedProperties.Add(nameof(RecurType)); } }

        /// <summary>
        /// Changes made inside the nested RecurDay go to its own ChangedProperties, not to Day
        /// here.
        /// </summary>
        public RecurDay Day { get => day; set { day = value; ChangedProperties.Add(nameof(Day)); } }
    }
}
