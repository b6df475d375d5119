/*
 * Carries a history between the API's JSON and the stored record, with FieldMap naming the columns
 * of the mapped members and embedded lists linking it to companies, contacts, groups and
 * opportunities. Each tracked setter adds its property name to ChangedProperties, so after
 * Json.NET fills an instance the set names the members the body carried. ID and HistoryType are
 * plain properties that are never tracked.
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

        /// <summary>
        /// An ICollection backed by a HashSet, so setting the same property twice keeps one entry;
        /// JsonIgnore keeps it out of request and response bodies.
        /// </summary>
        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        /// <summary>
        /// Untracked: setting the id never enters ChangedProperties, so a change-driven write does
        /// not treat it as an updated field.
        /// </summary>
        public Guid ID { get; set; }

        [FieldMap("HISTORYTYPE")]
        public int HistoryTypeID
        {
            get => historyTypeID;
            set { historyTypeID = value; ChangedProperties.Add(nameof(HistoryTypeID)); }
        }

        /// <summary>
        /// Untracked and without FieldMap, unlike HistoryTypeID; only HistoryTypeID records a
        /// change of type.
        /// </summary>
        public HistoryType HistoryType { get; set; }

        [FieldMap("REGARDING")]
        public string Regarding
        {
            get => regarding;
            set { regarding = value; ChangedProperties.Add(nameof(Regarding)); }
        }

        [FieldMap("DETAILS")]
        public string Details
        {
            get => details;
            set { details = value; ChangedProperties.Add(nameof(Details)); }
        }

        [FieldMap("STARTTIME")]
        public DateTime? StartTime
        {
            get => startTime;
            set { startTime = value; ChangedProperties.Add(nameof(StartTime)); }
        }

        [FieldMap("ENDTIME")]
        public DateTime? EndTime
        {
            get => endTime;
            set { endTime = value; ChangedProperties.Add(nameof(EndTime)); }
        }

        /// <summary>
        /// A non-nullable bool: a body sending false still records IsPrivate, while a body omitting
        /// it leaves the default false unrecorded.
        /// </summary>
        [FieldMap("ISPRIVATE")]
        public bool IsPrivate
        {
            get => isPrivate;
            set { isPrivate = value; ChangedProperties.Add(nameof(IsPrivate)); }
        }

        /// <summary>
        /// The user ids and OutlookID carry no FieldMap, so column mapping skips them even though
        /// they are tracked.
        /// </summary>
        public Guid CreateUserID
        {
            get => createUserID;
            set { createUserID = value; ChangedProperties.Add(nameof(CreateUserID)); }
        }

        public Guid ManageUserID
        {
            get => manageUserID;
            set { manageUserID = value; ChangedProperties.Add(nameof(ManageUserID)); }
        }

        public Guid? OutlookID
        {
            get => outlookID;
            set { outlookID = value; ChangedProperties.Add(nameof(OutlookID)); }
        }

        /// <summary>
        /// The lists start null; Json.NET assigns a new list through the setter, which records the
        /// name, but adding items through the getter records nothing.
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
