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

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        [FieldMap("NOTETEXT")]
        public string NoteText
        {
            get => noteText;
            set => Set(ref noteText, value, nameof(NoteText));
        }

        [FieldMap("DISPLAYDATE")]
        public DateTime? DisplayDate
        {
            get => displayDate;
            set => Set(ref displayDate, value, nameof(DisplayDate));
        }

        [FieldMap("NOTETYPE")]
        public int NoteTypeID
        {
            get => noteTypeID;
            set => Set(ref noteTypeID, value, nameof(NoteTypeID));
        }

        [FieldMap("ISPRIVATE")]
        public bool IsPrivate
        {
            get => isPrivate;
            set => Set(ref isPrivate, value, nameof(IsPrivate));
        }

        public Guid ManageUserID
        {
            get => manageUserID;
            set => Set(ref manageUserID, value, nameof(ManageUserID));
        }

        public List<EmbeddedCompany> Companies
        {
            get => companies;
            set => Set(ref companies, value, nameof(Companies));
        }

        public List<EmbeddedContact> Contacts
        {
            get => contacts;
            set => Set(ref contacts, value, nameof(Contacts));
        }

        public List<EmbeddedGroup> Groups
        {
            get => groups;
            set => Set(ref groups, value, nameof(Groups));
        }

        public List<EmbeddedOpportunity> Opportunities
        {
            get => opportunities;
            set => Set(ref opportunities, value, nameof(Opportunities));
        }

        public Attachment Attachment
        {
            get => attachment;
            set => Set(ref attachment, value, nameof(Attachment));
        }

        void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            ChangedProperties.Add(propertyName);
        }
    }
}
