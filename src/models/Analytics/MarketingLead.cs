using System;

namespace act.web.api.models.Analytics
{
    /// <summary>A contact followed as a hot lead, with its campaign figures.</summary>
    public class MarketingLead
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
