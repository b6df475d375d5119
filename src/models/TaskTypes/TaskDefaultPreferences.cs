using System.Collections.Generic;

namespace act.web.api.models.TaskTypes
{
    /// <summary>The user's defaults for new tasks of a task type.</summary>
    public class TaskDefaultPreferences
    {
        public int Priority { get; set; }

        /// <summary>The default duration, in minutes.</summary>
        public int Duration { get; set; }

        /// <summary>The default reminder lead, in minutes.</summary>
        public int Reminder { get; set; }

        public bool AutoRollover { get; set; }

        public bool IsAllDayEvent { get; set; }

        public string Color { get; set; }

        public List<TaskTypeDropDownFieldPreferences> TaskDropDownFields { get; set; } = new List<TaskTypeDropDownFieldPreferences>();
    }
}
