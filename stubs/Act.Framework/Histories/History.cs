// Stand-in for the CRM engine's history: a row of the HISTORY table, its type (HISTORYTYPE), its
// owners, the records it is linked to and its attached file.
using System;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    public partial class History : MutableEntity, IData
    {
        internal History(HistoryManager manager, Row row) : base(manager, row) { }

        public Guid CreateUserID
        {
            get => (Guid?)Row["CREATEUSERID"] ?? Guid.Empty;
            set => Row["CREATEUSERID"] = value;
        }

        public Guid ManageUserID
        {
            get => (Guid?)Row["MANAGEUSERID"] ?? Guid.Empty;
            set => Row["MANAGEUSERID"] = value;
        }

        public HistoryType HistoryType
        {
            get => ((HistoryManager)Manager).GetHistoryType((int?)Row["HISTORYTYPE"]);
            set => Row["HISTORYTYPE"] = value?.HistoryTypeId;
        }

        public string Regarding
        {
            get => (string)Row["REGARDING"];
            set => Row["REGARDING"] = value;
        }

        public string Details
        {
            get => (string)Row["DETAILS"];
            set => Row["DETAILS"] = value;
        }

        public bool IsPrivate
        {
            get => (bool?)Row["ISPRIVATE"] ?? false;
            set => Row["ISPRIVATE"] = value;
        }

        /// <summary>The activity whose clearing recorded this history; empty when none did.</summary>
        internal Guid ActivityID
        {
            get => (Guid?)Row["ACTIVITYID"] ?? Guid.Empty;
            set => Row["ACTIVITYID"] = value;
        }

        public DateTime StartTime
        {
            get => (DateTime?)Row["STARTTIME"] ?? DateTime.MinValue;
            set => Row["STARTTIME"] = value;
        }

        public DateTime EndTime
        {
            get => (DateTime?)Row["ENDTIME"] ?? DateTime.MinValue;
            set => Row["ENDTIME"] = value;
        }

        public Guid? OutlookID
        {
            get => (Guid?)Row["OUTLOOKID"];
            set => Row["OUTLOOKID"] = value;
        }

        /// <summary>The attached file; null when the history has none.</summary>
        public SupplementalFiles.Attachment Attachment
        {
            get => Row["ATTACHMENT"] as SupplementalFiles.Attachment;
            set => Row["ATTACHMENT"] = value;
        }

        public CompanyList CompanyList
        {
            get => Manager.Framework.Companies.GetCompaniesByID(null, LinkColumns.Get(Row, LinkColumns.Companies));
            set => LinkColumns.Set(Row, LinkColumns.Companies, value?.Select(c => c.ID));
        }

        public ContactList ContactList
        {
            get => Manager.Framework.Contacts.GetContactsByID(null, LinkColumns.Get(Row, LinkColumns.Contacts));
            set => LinkColumns.Set(Row, LinkColumns.Contacts, value?.Select(c => c.ID));
        }

        public GroupList GroupList
        {
            get => Manager.Framework.Groups.GetGroupsByID(null, LinkColumns.Get(Row, LinkColumns.Groups));
            set => LinkColumns.Set(Row, LinkColumns.Groups, value?.Select(g => g.ID));
        }

        public OpportunityList OpportunityList
        {
            get => Manager.Framework.Opportunities.GetOpportunitiesByID(null, LinkColumns.Get(Row, LinkColumns.Opportunities));
            set => LinkColumns.Set(Row, LinkColumns.Opportunities, value?.Cast<Opportunity>().Select(o => o.ID));
        }
    }
}
