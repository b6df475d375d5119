/*
 * Holds five task-scheduling preference values as plain auto-properties, with no change tracking,
 * so nothing marks which of them a request set.
 */
namespace act.web.api.models.Preferences
{
    /// <summary>The user's general preferences for scheduling tasks.</summary>
    public class TaskPreferences
    {
        public bool TaskConflictChecking { get; set; }

        public bool MakeNewTaskPublic { get; set; }

        public bool ScheduleTaskForNewContact { get; set; }

        public bool SchedulingSeparateTasks { get; set; }

        public ClearingTaskActions ClearingTasks { get; set; }
    }
}
