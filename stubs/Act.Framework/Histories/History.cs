// Stand-in for the CRM engine's history: a row of the HISTORY table with its type (HISTORYTYPE), times and details.
using System;
using Act.Framework.MutableEntities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    public partial class History : LinkedEntity, IData
    {
        internal History(HistoryManager manager, Row row) : base(manager, row) { }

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
    }
}
