using System;

namespace act.web.api.models.Users
{
    /// <summary>A permission a user's role holds, and its group.</summary>
    [Act.SDK.Mapping.MapHint]
    public class Feature
    {
        public Guid ID { get; set; }

        public string FeatureName { get; set; }

        public string FeatureDisplayName { get; set; }

        public FeatureSet Category { get; set; }
    }
}
