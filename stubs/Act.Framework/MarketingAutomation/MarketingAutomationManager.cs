// Stand-in for the CRM engine's marketing automation manager: CAMPAIGN_RESULT rows and the contacts each is recorded for (CAMPAIGN_RESULT_CONTACT).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.MarketingAutomation
{
    public partial class MarketingAutomationManager
    {
        readonly ActFramework framework;

        internal MarketingAutomationManager(ActFramework framework)
        {
            this.framework = framework;
        }

        internal Store.Table Results => framework.Store.Table("CAMPAIGN_RESULT");
        internal Store.Table ResultContacts => framework.Store.Table("CAMPAIGN_RESULT_CONTACT");

        /// <summary>
        /// Records one campaign e-mail's result for a recipient and the given contacts; a result
        /// already kept for the same e-mail and recipient is brought up to date. Returns its id.
        /// </summary>
        public Guid ChronicleCampaignResult(Guid emailId, Guid campaignId, string campaignName, Guid[] contacts, string receiverEmail, string senderEmail,
                                            DateTime? sendDate, string subject, string url, string jumpUrl, bool clicked, DateTime? clickDate,
                                            bool opened, DateTime? openDate, bool bounced, bool unsubscribed, bool complained, bool isPrivate)
        {
            lock (framework.Store.Sync)
            {
                var user = framework.CurrentUser;
                var now = DateTime.UtcNow;
                var row = Results.Rows.FirstOrDefault(r => (Guid?)r["CAMPAIGN_EMAILID"] == emailId
                                                           && string.Equals((string)r["RECIPIENT_EMAIL"], receiverEmail, StringComparison.OrdinalIgnoreCase));
                if (row == null)
                {
                    row = Results.Insert(Guid.NewGuid());
                    row["CREATEDATE"] = now;
                    row["CREATEUSERID"] = user.ID;
                    row["CREATOR_NAME"] = user.DisplayName;
                    row["MANAGEUSERID"] = user.ID;
                    row["MANAGER_NAME"] = user.DisplayName;
                    row["OPENS"] = 0;
                    row["CLICKS"] = 0;
                }
                row["CAMPAIGN_EMAILID"] = emailId;
                row["CAMPAIGNID"] = campaignId;
                row["CAMPAIGN_NAME"] = campaignName;
                row["RECIPIENT_EMAIL"] = receiverEmail;
                row["SENDER_EMAIL"] = senderEmail;
                row["SENDDATE"] = sendDate ?? (DateTime?)row["SENDDATE"];
                row["SUBJECT_LINE"] = subject;
                row["URL"] = url;
                row["JUMPTO_URL"] = jumpUrl;
                if (clicked)
                {
                    row["CLICKS"] = ((int?)row["CLICKS"] ?? 0) + 1;
                    row["LASTCLICKDATE"] = clickDate ?? now;
                }
                if (opened)
                {
                    row["OPENS"] = ((int?)row["OPENS"] ?? 0) + 1;
                    row["OPENDATE"] = openDate ?? now;
                }
                row["ISBOUNCED"] = bounced;
                row["ISUNSUBSCRIBED"] = unsubscribed;
                row["HASCOMPLAINED"] = complained;
                row["ISPRIVATE"] = isPrivate;
                row["EDITDATE"] = now;
                row["EDITUSERID"] = user.ID;
                row["EDITOR_NAME"] = user.DisplayName;

                var known = ResultContacts.Rows.Where(r => (Guid?)r["CAMPAIGN_RESULTSID"] == row.ID).Select(r => (Guid)r["CONTACTID"]).ToList();
                foreach (var contact in (contacts ?? new Guid[0]).Distinct().Except(known))
                {
                    var link = ResultContacts.Insert(Guid.NewGuid());
                    link["CAMPAIGN_RESULTSID"] = row.ID;
                    link["CONTACTID"] = contact;
                }
                return row.ID;
            }
        }

        /// <summary>The results recorded for a contact, the latest sent first.</summary>
        IReadOnlyCollection<TBL_CAMPAIGN_RESULT> GetCampaignResultsByContact(Guid contactId)
        {
            lock (framework.Store.Sync)
            {
                var ids = new HashSet<Guid>(ResultContacts.Rows.Where(r => (Guid?)r["CONTACTID"] == contactId).Select(r => (Guid)r["CAMPAIGN_RESULTSID"]));
                return Results.Rows.Where(r => ids.Contains(r.ID)).OrderByDescending(r => (DateTime?)r["SENDDATE"]).Select(ToResult).ToList().AsReadOnly();
            }
        }

        internal static TBL_CAMPAIGN_RESULT ToResult(Store.Row row) => new TBL_CAMPAIGN_RESULT
        {
            CAMPAIGN_RESULTSID = row.ID,
            CAMPAIGNID = (Guid?)row["CAMPAIGNID"],
            CAMPAIGN_EMAILID = (Guid?)row["CAMPAIGN_EMAILID"],
            CAMPAIGN_NAME = (string)row["CAMPAIGN_NAME"],
            SUBJECT_LINE = (string)row["SUBJECT_LINE"],
            SENDER_EMAIL = (string)row["SENDER_EMAIL"],
            RECIPIENT_EMAIL = (string)row["RECIPIENT_EMAIL"],
            TYPENUM = (int?)row["TYPENUM"],
            SENDDATE = (DateTime?)row["SENDDATE"],
            OPENDATE = (DateTime?)row["OPENDATE"],
            OPENS = (int?)row["OPENS"],
            CLICKS = (int?)row["CLICKS"],
            LASTCLICKDATE = (DateTime?)row["LASTCLICKDATE"],
            URL = (string)row["URL"],
            JUMPTO_URL = (string)row["JUMPTO_URL"],
            ISBOUNCED = (bool?)row["ISBOUNCED"],
            HASCOMPLAINED = (bool?)row["HASCOMPLAINED"],
            ISUNSUBSCRIBED = (bool?)row["ISUNSUBSCRIBED"],
            ISPRIVATE = (bool?)row["ISPRIVATE"],
            CREATEDATE = (DateTime?)row["CREATEDATE"],
            CREATEUSERID = (Guid?)row["CREATEUSERID"],
            CREATOR_NAME = (string)row["CREATOR_NAME"],
            EDITDATE = (DateTime?)row["EDITDATE"],
            EDITUSERID = (Guid?)row["EDITUSERID"],
            EDITOR_NAME = (string)row["EDITOR_NAME"],
            MANAGEUSERID = (Guid?)row["MANAGEUSERID"],
            MANAGER_NAME = (string)row["MANAGER_NAME"]
        };
    }
}
