using System;

namespace act.web.api.models.MarketingAutomation
{
    /// <summary>
    /// One campaign e-mail sent to a recipient, with what the recipient did with it, to record
    /// against the recipient's contacts. Id is the stored result's id.
    /// </summary>
    public class MarketingAutomationEmail
    {
        public Guid Id { get; set; }

        public Guid EmailId { get; set; }

        public Guid CampaignId { get; set; }

        public string CampaignName { get; set; }

        /// <summary>The contacts the result is recorded for; when empty, those with the receiver's address.</summary>
        public Guid[] Contacts { get; set; }

        public string ReceiverEmail { get; set; }

        public string SenderEmail { get; set; }

        public DateTime? SendDate { get; set; }

        public string Subject { get; set; }

        public string Url { get; set; }

        public string JumpUrl { get; set; }

        public bool? Clicks { get; set; }

        public DateTime? ClickDate { get; set; }

        public bool? Opens { get; set; }

        public DateTime? OpenDate { get; set; }

        public bool? Bounced { get; set; }

        public bool? Unsubscribed { get; set; }

        public bool? Complained { get; set; }

        public bool? IsPrivate { get; set; }
    }
}
