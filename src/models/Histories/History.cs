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

namespace act.web.api.models.Histories
{
    /// <summary>
    /// A history: a record of something done (a call, a meeting, a document), linked to at least
    /// one company, contact, group or opportunity. ChangedProperties names each member the request
    /// set, so a partial update touches only those.
    /// </summary>
    [MapHint("Histories", RecordType.History)]
    public class History : IDelta
    {
        int historyTypeID;
        string regarding;
        string details;
        DateTime? startTime;
        DateTime? endTime;
        bool isPrivate;
        Guid createUserID;
        Guid manageUserID;
        Guid? outlookID;
        List<EmbeddedCompany> companies;
        List<EmbeddedContact> contacts;
        List<EmbeddedGroup> groups;
        List<EmbeddedOpportunity> opportunities;
        Attachment attachment;

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        [FieldMap("HISTORYTYPE")]
        public int HistoryTypeID
        {
            get => historyTypeID;
            set => Set(ref historyTypeID, value, nameof(HistoryTypeID));
        }

        public HistoryType HistoryType { get; set; }

        [FieldMap("REGARDING")]
        public string Regarding
        {
            get => regarding;
            set => Set(ref regarding, value, nameof(Regarding));
        }

        [FieldMap("DETAILS")]
        public string Details
        {
            get => details;
            set => Set(ref details, value, nameof(Details));
        }

        [FieldMap("STARTTIME")]
        public DateTime? StartTime
        {
            get => startTime;
            set => Set(ref startTime, value, nameof(StartTime));
        }

        [FieldMap("ENDTIME")]
        public DateTime? EndTime
        {
            get => endTime;
            set => Set(ref endTime, value, nameof(EndTime));
        }

        [FieldMap("ISPRIVATE")]
        public bool IsPrivate
        {
            get => isPrivate;
            set => Set(ref isPrivate, value, nameof(IsPrivate));
        }

        public Guid CreateUserID
        {
            get => createUserID;
            set => Set(ref createUserID, value, nameof(CreateUserID));
        }

        public Guid ManageUserID
        {
            get => manageUserID;
            set => Set(ref manageUserID, value, nameof(ManageUserID));
        }

        public Guid? OutlookID
        {
            get => outlookID;
            set => Set(ref outlookID, value, nameof(OutlookID));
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
