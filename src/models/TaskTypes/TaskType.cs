using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.TaskTypes
{
    /// <summary>
    /// A task type (an activity type, built-in or custom) with its history types and the user's
    /// default preferences for it. The setters record the names of the properties set, so a PATCH
    /// writes only those.
    /// </summary>
    [MapHint]
    public class TaskType
    {
        int id = -1;
        Guid taskTypeGuid;
        string name, description;
        bool? isActive;
        List<TaskTypesHistoryType> historyTypes;
        TaskDefaultPreferences defaultPreferences;

        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public int Id { get => id; set { id = value; ChangedProperties.Add(nameof(Id)); } }

        public Guid TaskTypeGuid { get => taskTypeGuid; set { taskTypeGuid = value; ChangedProperties.Add(nameof(TaskTypeGuid)); } }

        public string Name { get => name; set { name = value; ChangedProperties.Add(nameof(Name)); } }

        public string Description { get => description; set { description = value; ChangedProperties.Add(nameof(Description)); } }

        public bool? IsActive { get => isActive; set { isActive = value; ChangedProperties.Add(nameof(IsActive)); } }

        public bool IsCustom { get; set; }

        /// <summary>False while tasks of the type exist.</summary>
        public bool IsDeletable { get; set; }

        public List<TaskTypesHistoryType> HistoryTypes { get => historyTypes; set { historyTypes = value; ChangedProperties.Add(nameof(HistoryTypes)); } }

        public TaskDefaultPreferences DefaultPreferences { get => defaultPreferences; set { defaultPreferences = value; ChangedProperties.Add(nameof(DefaultPreferences)); } }
    }
}
