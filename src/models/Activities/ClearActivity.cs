using System;
using act.web.api.models.ActivityTypes;

namespace act.web.api.models.Activities
{
    /// <summary>The history that clearing a task records: its type, subject, times, details and privacy.</summary>
    public class ClearActivity
    {
        public ClearHistoryType HistoryType { get; set; }

        public string Subject { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Details { get; set; }

        /// <summary>Whether the task's details go into the history.</summary>
        public bool IncludeDetailsToHistory { get; set; }

        public bool IsPrivate { get; set; }
    }
}
