/*
 * Holds a note's values, which the mapping attributes tie to engine fields. Each setter except the
 * one for ID also records its property name in ChangedProperties. That set is a HashSet, so
 * setting a property twice leaves one entry, and assigning a value equal to the current one still
 * counts as a change. A new instance starts with an empty set, so only setters called after
 * construction mark members as changed, such as those Json.NET calls for the fields present in a
 * request body.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Attachments;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using Newtonsoft.Json;

namespace act.web.api.models.Notes
{
    /// <summary>
    /// A note, linked to at least one company, contact, group or opportunity. ChangedProperties
    /// names each member the request set, so a partial update touches only those.
    /// </summary>
    [MapHint("Notes", RecordType.Note)]
    public class Note : IDelta
    {
        /// <summary>
        /// Backing fields for the tracked properties, so reading through the getters never marks a
        /// member as changed.
        /// </summary>
        string noteText;
        DateTime? displayDate;
        int noteTypeID;
        bool isPrivate;
        Guid manageUserID;
        List<EmbeddedCompany> companies;
        List<EmbeddedContact> contacts;
        List<EmbeddedGroup> groups;
        List<EmbeddedOpportunity> opportunities;
        Attachment attachment;

        /// <summary>
        /// Kept out of JSON, so the change list is neither sent to clients nor filled from a body.
        /// It is get-only, so it can be added to but never replaced.
        /// </summary>
        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        /// <summary>
        /// ID has a plain auto-property, so setting it never adds to ChangedProperties.
        /// </summary>
        public Guid ID { get; set; }

        [FieldMap("NOTETEXT")]
        public string NoteText
        {
            get => noteText;
            set { noteText = value; ChangedProperties.Add(nameof(NoteText)); }
        }

        [FieldMap("DISPLAYDATE")]
        public DateTime? DisplayDate
        {
            get => displayDate;
            set { displayDate = value; ChangedProperties.Add(nameof(DisplayDate)); }
        }

        [FieldMap("NOTETYPE")]
        public int NoteTypeID
        {
            get => noteTypeID;
            set { noteTypeID = value; ChangedProperties.Add(nameof(NoteTypeID)); }
        }

        [FieldMap("ISPRIVATE")]
        public bool IsPrivate
        {
            get => isPrivate;
            set { isPrivate = value; ChangedProperties.Add(nameof(IsPrivate)); }
        }

        /// <summary>
        /// ManageUserID and the link lists below carry no FieldMap, so no attribute ties them to a
        /// named field.
        /// </summary>
        public Guid ManageUserID
        {
            get => manageUserID;
            set { manageUserID = value; ChangedProperties.Add(nameof(ManageUserID)); }
        }

        /// <summary>
        /// Only assigning a new list is recorded. Adding to or removing from the list returned by
        /// the getter leaves ChangedProperties as it was.
        /// </summary>
        public List<EmbeddedCompany> Companies
        {
            get => companies;
            set { companies = value; ChangedProperties.Add(nameof(Companies)); }
        }

        public List<EmbeddedContact> Contacts
        {
            get => contacts;
            set { contacts = value; ChangedProperties.Add(nameof(Contacts)); }
        }

        public List<EmbeddedGroup> Groups
        {
            get => groups;
            set { groups = value; ChangedProperties.Add(nameof(Groups)); }
        }

        public List<EmbeddedOpportunity> Opportunities
        {
            get => opportunities;
            set { opportunities = value; ChangedProperties.Add(nameof(Opportunities)); }
        }

        public Attachment Attachment
        {
            get => attachment;
            set { attachment = value; ChangedProperties.Add(nameof(Attachment)); }
        }
    }
}
