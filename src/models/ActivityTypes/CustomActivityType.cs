using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.ActivityTypes
{
    /// <summary>
    /// An activity type (built-in or custom) with the history types that clearing it records. The
    /// setters record the names of the properties set, so a PATCH writes only those.
    /// </summary>
    [MapHint]
    public class CustomActivityType
    {
        int id;
        Guid activityTypeGuid;
        string name, description;
        bool? isActive;
        List<ClearHistoryType> historyTypes;

        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public int Id { get => id; set { id = value; ChangedProperties.Add(nameof(Id)); } }

        public Guid ActivityTypeGuid { get => activityTypeGuid; set { activityTypeGuid = value; ChangedProperties.Add(nameof(ActivityTypeGuid)); } }

        public string Name { get => name; set { name = value; ChangedProperties.Add(nameof(Name)); } }

        public string Description { get => description; set { description = value; ChangedProperties.Add(nameof(Description)); } }

        public bool? IsActive { get => isActive; set { isActive = value; ChangedProperties.Add(nameof(IsActive)); } }

        public bool IsCustom { get; set; }

        public List<ClearHistoryType> HistoryTypes { get => historyTypes; set { historyTypes = value; ChangedProperties.Add(nameof(HistoryTypes)); } }
    }
}
