using System;

namespace act.web.api.models.Configuration
{
    /// <summary>A user's saved analytics view definition (the text the dashboard stores).</summary>
    public class ConfigurationDefinition
    {
        public Guid UserId { get; set; }

        public string Definition { get; set; }
    }
}
