using System;

namespace act.web.api.models.Tasks
{
    /// <summary>The values of the history a clear records; each one left out takes the task's own.</summary>
    public class TaskClearHistory
    {
        public string Subject { get; set; }

        public string Details { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public bool? IsPrivate { get; set; }

        /// <summary>Whether details go into the history; left out counts as true.</summary>
        public bool? IncludeDetailsToHistory { get; set; }
    }
}
