using System;

namespace act.web.api.models.Analytics
{
    /// <summary>One campaign's e-mails of the period: how many were sent, opened, clicked, bounced and unsubscribed.</summary>
    public class CampaignInfo
    {
        public Guid? CampaignID { get; set; }

        public string CampaignName { get; set; }

        public int Sent { get; set; }

        public int Opened { get; set; }

        public int Clicked { get; set; }

        public int Bounced { get; set; }

        public int Unsubscribed { get; set; }

        public int Complained { get; set; }
    }
}
