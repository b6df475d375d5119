using System.Collections.Generic;

namespace act.web.api.models.Preferences
{
    /// <summary>The salutation options, the name-parser lists and the auto-show flag of the name dialog.</summary>
    public class SalutationNamePreferences
    {
        public IEnumerable<SalutationSetting> SalutationSettings { get; set; }

        public IEnumerable<NameAffixSetting> NameAffixSettings { get; set; }

        public bool AutoShowDialog { get; set; }
    }
}
