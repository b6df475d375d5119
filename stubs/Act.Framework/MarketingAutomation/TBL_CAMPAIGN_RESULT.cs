// Stand-in for the CRM engine's campaign result row: one campaign e-mail's result for one recipient.
using System;

namespace Act.Framework.MarketingAutomation
{
    public partial class TBL_CAMPAIGN_RESULT
    {
        public Guid CAMPAIGN_RESULTSID { get; set; }
        public Guid? CAMPAIGNID { get; set; }
        public Guid? CAMPAIGN_EMAILID { get; set; }
        public string CAMPAIGN_NAME { get; set; }
        public string SUBJECT_LINE { get; set; }
        public string SENDER_EMAIL { get; set; }
        public string RECIPIENT_EMAIL { get; set; }
        public int? TYPENUM { get; set; }
        public DateTime? SENDDATE { get; set; }
        public DateTime? OPENDATE { get; set; }
        public int? OPENS { get; set; }
        public int? CLICKS { get; set; }
        public DateTime? LASTCLICKDATE { get; set; }
        public string URL { get; set; }
        public string JUMPTO_URL { get; set; }
        public bool? ISBOUNCED { get; set; }
        public bool? HASCOMPLAINED { get; set; }
        public bool? ISUNSUBSCRIBED { get; set; }
        public bool? ISPRIVATE { get; set; }
        public DateTime? CREATEDATE { get; set; }
        public Guid? CREATEUSERID { get; set; }
        public string CREATOR_NAME { get; set; }
        public DateTime? EDITDATE { get; set; }
        public Guid? EDITUSERID { get; set; }
        public string EDITOR_NAME { get; set; }
        public Guid? MANAGEUSERID { get; set; }
        public string MANAGER_NAME { get; set; }
    }
}
