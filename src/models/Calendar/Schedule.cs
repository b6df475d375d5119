using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace act.web.api.models.Calendar
{
    /// <summary>One day of a calendar: its date, its items and how many of each kind there are.</summary>
    public class Schedule
    {
        public string Date { get; set; }

        public int Total { get; set; }

        public int TotalActivities { get; set; }

        public int TotalHistories { get; set; }

        public List<ScheduledItems> Items { get; set; }

        /// <summary>The start of the day, which a calendar request's $filter on StartTime selects; not sent.</summary>
        [JsonIgnore]
        public DateTime StartTime => DateTime.Parse(Date);
    }
}
