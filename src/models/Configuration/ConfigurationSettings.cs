using System;

namespace act.web.api.models.Configuration
{
    /// <summary>A user's saved opportunity pipeline view settings.</summary>
    public class ConfigurationSettings
    {
        public Guid UserId { get; set; }

        public string SettingsDefinition { get; set; }
    }
}
