using System;

namespace act.web.api.models.Analytics
{
    /// <summary>One day's campaign e-mails: how many were sent, opened, clicked, bounced and unsubscribed.</summary>
    public class EmarketingHistory
    {
        public DateTime Date { get; set; }

        public int Sent { get; set; }

        public int Opened { get; set; }

        public int Clicked { get; set; }

        public int Bounced { get; set; }

        public int Unsubscribed { get; set; }
    }
}
