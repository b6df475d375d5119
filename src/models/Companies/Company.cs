/*
 * Maps a company record for the API. FieldMap attributes name its columns, and Address's column
 * names are appended to BUSINESS_, as BUSINESS_ plus CITY. ID and ParentID carry no FieldMap.
 * Created and Edited have plain setters and are not tracked.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Companies
{
    /// <summary>
    /// A company: its name, parent company, record manager, address, phone and user-defined
    /// fields. The setters record the names of the properties set, so a PATCH writes only those.
    /// </summary>
    [MapHint("Companies", RecordType.Company)]
    public class Company
    {
        Guid id, parentId;
        string name, recordManager, phone, website;
        Address address;
        /// <summary>
        /// Starts as an empty dictionary, so CustomFields is not null unless a caller sets it to
        /// null.
        /// </summary>
        Dictionary<string, object> customFields = new Dictionary<string, object>();

        /// <summary>
        /// Not serialized. The setters fill it during deserialization too, so a request body leaves
        /// it listing the tracked properties the body contained.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get => id; set { id = value; ChangedProperties.Add(nameof(ID)); } }

        [FieldMap("NAME")]
        public string Name { get => name; set { name = value; ChangedProperties.Add(nameof(Name)); } }

        /// <summary>The parent company; the service links it.</summary>
        public Guid ParentID { get => parentId; set { parentId = value; ChangedProperties.Add(nameof(ParentID)); } }

        [FieldMap("RECORDMANAGER")]
        public string RecordManager { get => recordManager; set { recordManager = value; ChangedProperties.Add(nameof(RecordManager)); } }

        [FieldMap("BUSINESS_")]
        public Address Address { get => address; set { address = value; ChangedProperties.Add(nameof(Address)); } }

        [FieldMap("PHONE")]
        public string Phone { get => phone; set { phone = value; ChangedProperties.Add(nameof(Phone)); } }

        [FieldMap("WEBSITE")]
        public string Website { get => website; set { website = value; ChangedProperties.Add(nameof(Website)); } }

        [FieldMap("CREATEDATE")]
        public DateTime? Created { get; set; }

        [FieldMap("EDITDATE")]
        public DateTime? Edited { get; set; }

        /// <summary>
        /// Replace makes Json.NET build a new dictionary and call the setter, so CustomFields is
        /// recorded. Otherwise Json.NET would fill the existing dictionary through the getter, and
        /// the change would go unrecorded.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, object> CustomFields { get => customFields; set { customFields = value; ChangedProperties.Add(nameof(CustomFields)); } }
    }
}
