/*
 * Holds one recipient's result for a campaign e-mail as plain, untracked properties; every member
 * but CampaignResultsId can be null, so absent data stays null rather than zero or false.
 */
using System;

namespace act.web.api.models.MarketingAutomation
{
    /// <summary>One e-mail campaign's result for one recipient: when it was sent, opened and clicked.</summary>
    public class CampaignResult
    {
        public Guid CampaignResultsId { get; set; }
        public Guid? CampaignId { get; set; }
        public Guid? CampaignEmailId { get; set; }
        public string CampaignName { get; set; }
        public string SubjectLine { get; set; }
        public string SenderEmail { get; set; }
        public string RecipientEmail { get; set; }
        public int? TypeEnum { get; set; }
        public DateTime? SendDate { get; set; }
        public DateTime? OpenDate { get; set; }
        /// <summary>
        /// Counts held as int?, where null means no count was given rather than zero.
        /// </summary>
        public int? Opens { get; set; }
        public int? Clicks { get; set; }
        public DateTime? LastClickDate { get; set; }
        public string Url { get; set; }
        public string JumpToURL { get; set; }
        public bool? IsBounced { get; set; }
        public bool? HasComplained { get; set; }
        public bool? IsUnsubscribed { get; set; }
        public bool? IsPrivate { get; set; }
        public DateTime? CreateDate { get; set; }
        public Guid? CreateUserId { get; set; }
        /// <summary>
        /// Each user id comes with a name in a separate property, and the two are set independently
        /// of each other.
        /// </summary>
        public string CreatorName { get; set; }
        public DateTime? EditDate { get; set; }
        public Guid? EditUserId { get; set; }
        public string EditorName { get; set; }
        public Guid? ManageUserId { get; set; }
        public string ManagerName { get; set; }
    }
}
