/*
 * A flat data holder with the same twelve properties as TaskListActivity, one row per activity
 * scheduled for a user.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>An activity scheduled for a user.</summary>
    public class UserActivityDetail
    {
        public string ID { get; set; }

        public Guid ActivityID { get; set; }

        public string Regarding { get; set; }

        /// <summary>
        /// StartTime and EndTime are non-nullable, so each row carries both, and each is
        /// DateTime.MinValue if unset.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// The type comes as an int id with its display name beside it.
        /// </summary>
        public int ActivityTypeID { get; set; }

        public string ActivityTypeName { get; set; }

        public int PriorityID { get; set; }

        public string PriorityName { get; set; }

        public bool IsCleared { get; set; }

        public Guid ScheduledForID { get; set; }

        public string ScheduledFor { get; set; }
    }
}
