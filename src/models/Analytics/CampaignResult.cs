/*
 * A flat data holder with no logic, giving the counts of one e-mail together with its campaign and
 * send date.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The figures of one campaign e-mail.</summary>
    public class CampaignResult
    {
        /// <summary>
        /// CampaignID, CampaignEmailID and SendDate are nullable, so a row may lack them.
        /// </summary>
        public Guid? CampaignID { get; set; }

        public string CampaignName { get; set; }

        public Guid? CampaignEmailID { get; set; }

        public string Subject { get; set; }

        public DateTime? SendDate { get; set; }

        public int Sent { get; set; }

        public int Opens { get; set; }

        public int UniqueOpens { get; set; }

        public int Clicks { get; set; }

        public int UniqueClicks { get; set; }

        public int Bounced { get; set; }

        public int Unsubscribed { get; set; }
    }
}
