using System;

namespace act.web.api.models.Calendar
{
    /// <summary>An activity or history on a calendar day.</summary>
    public class ScheduledItems
    {
        public Guid Id { get; set; }

        public CalendarRecordTypes RecordType { get; set; }

        public string Title { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>The length in minutes.</summary>
        public double Duration { get; set; }

        /// <summary>The length as the engine gives it.</summary>
        public TimeSpan DurationDisplay { get; set; }

        public bool IsPrivate { get; set; }

        public string Details { get; set; }
    }
}
