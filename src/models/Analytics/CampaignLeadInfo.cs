using System;

namespace act.web.api.models.Analytics
{
    /// <summary>A contact campaign e-mails went to, with what the contact did with them.</summary>
    public class CampaignLeadInfo
    {
        public Guid ContactID { get; set; }

        public string ContactName { get; set; }

        public string Email { get; set; }

        public string RecordManager { get; set; }

        public string[] Campaigns { get; set; }

        public int Sent { get; set; }

        public int Opens { get; set; }

        public int Clicks { get; set; }

        public DateTime? LastActivity { get; set; }
    }
}
