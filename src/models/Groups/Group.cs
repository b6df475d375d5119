using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Groups
{
    /// <summary>
    /// A group: its name, description, parent group, record manager and number of contacts. The
    /// setters record the names of the properties set, so a PATCH writes only those.
    /// </summary>
    [MapHint("Groups", RecordType.Group)]
    public class Group
    {
        Guid id, parentId;
        string name, description, recordManager;
        Dictionary<string, object> customFields = new Dictionary<string, object>();

        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid Id { get => id; set { id = value; ChangedProperties.Add(nameof(Id)); } }

        [FieldMap("NAME")]
        public string Name { get => name; set { name = value; ChangedProperties.Add(nameof(Name)); } }

        [FieldMap("DESCRIPTION")]
        public string Description { get => description; set { description = value; ChangedProperties.Add(nameof(Description)); } }

        /// <summary>The parent group; the service links it.</summary>
        public Guid ParentID { get => parentId; set { parentId = value; ChangedProperties.Add(nameof(ParentID)); } }

        [FieldMap("RECORDMANAGER")]
        public string RecordManager { get => recordManager; set { recordManager = value; ChangedProperties.Add(nameof(RecordManager)); } }

        /// <summary>The number of the group's contacts.</summary>
        public int Contacts { get; set; }

        [FieldMap("CREATEDATE")]
        public DateTime? Created { get; set; }

        [FieldMap("EDITDATE")]
        public DateTime? Edited { get; set; }

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, object> CustomFields { get => customFields; set { customFields = value; ChangedProperties.Add(nameof(CustomFields)); } }
    }
}
