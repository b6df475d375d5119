using System;

namespace act.web.api.models.Users
{
    /// <summary>A user's saved opportunity pipeline view settings.</summary>
    public class OpportunityPipelineViewSettings
    {
        public Guid UserId { get; set; }

        public string SettingsDefinition { get; set; }
    }
}
